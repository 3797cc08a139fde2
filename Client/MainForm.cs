/*
 * Main creates the user folders. When the first argument names a .pmark or .xml file, it offers
 * that file to a visible window titled "Peer>Mark" through a ProcessMailBox and exits once one
 * accepts it; otherwise it opens the Model, imports the file itself and runs the window until it
 * closes. The form builds its menu and panels, then hands the model, the views and its own handle
 * to a Controller, which updates, sorts and filters the lists. Menu handlers change a mode, call
 * controller_DisplayModeChanged so the menu checks and filter boxes follow, and then have the
 * controller redraw. Size, display mode, sort mode and direction are read from ConfigFile at
 * construction and written back in OnClosed.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Util;                                         // PathTool, ConvertDatabase, Importer
using CustomControls;
using ThreadMessaging;
using MiveLinDomain;

namespace Client
{
	/// <summary>
	/// The main window, titled "Peer>Mark": the bookmark list, the packages and the detail panels,
	/// joined by the Controller.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private Model model;
		private Controller controller;

		private UriList uriList;
		private PackageListView packageListView;
		private BookmarkPanel bookmarkPanel;
		private PackagePanel packagePanel;
		private System.Windows.Forms.Panel leftPanel;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Label searchLabel;
		private System.Windows.Forms.TextBox searchText;
		private System.Windows.Forms.Label tagLabel;
		private System.Windows.Forms.ComboBox tagComboBox;
		private System.Windows.Forms.MainMenu mainMenu;
		private MenuItem viewMenuItem;
		private MenuItem reverseMenuItem;

		/// <summary>
		/// A .pmark or .xml file on the command line is imported: by the running window when there
		/// is one, else here before the window opens.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			// The user data folder, and in it the folder of the user's package icons, which the
			// Importer writes into and nothing else creates.
			Directory.CreateDirectory(Path.GetDirectoryName(PathTool.GetPath("mivelin.databasefile", "mivelin.db")));
			Directory.CreateDirectory(PathTool.GetPath("package.images.user", "packageimages"));

			string importFile = null;
			// The extension test lowercases, so "List.PMARK" also counts; the path is made full
			// because it is sent to another process whose working folder may differ.
			if(args.Length > 0 && (args[0].ToLower().EndsWith(".pmark") || args[0].ToLower().EndsWith(".xml")))
			{
				importFile = Path.GetFullPath(args[0]);
				EnumWindows enumWindows = new EnumWindows();
				enumWindows.GetWindows();
				foreach(EnumWindowsItem item in enumWindows.Items)
				{
					// A closed BusyForm, also titled "Peer>Mark", stays as a hidden window.
					if(item.Visible && "Peer>Mark".Equals(item.Text))
					{
						ProcessMailBox messageBox = new ProcessMailBox(item.Handle.ToString(), 1024);
						// SetContent is given five seconds; when it does not succeed the loop goes
						// on to the next matching window, and if none succeeds this process
						// imports the file itself below.
						bool isSet = messageBox.SetContent("import:" + importFile, new TimeSpan(0, 0, 5));
						messageBox.Dispose();
						if(isSet)
						{
							// The running window is restored and this process ends without opening
							// a second window.
							item.Restore();
							return;
						}
					}
				}
			}

			ConvertDatabase.Convert();
			Model model = new Model(PathTool.GetPath("mivelin.schemafile", "clientSchema.sql"), PathTool.GetPath("mivelin.databasefile", "mivelin.db"));
			// A named file that does not exist is passed over without a message, and the window
			// still opens.
			if(importFile != null && File.Exists(importFile))
			{
				StreamReader stream = new StreamReader(importFile);
				try
				{
					new Importer(model).Import(stream);
				}
				catch(Exception x)
				{
					// An import failure is only reported; the window still opens.
					MessageBox.Show("Import failed: " + x.Message, "Import Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				stream.Close();
			}
			Application.Run(new MainForm(model));
			// Application.Run returns once the form is closed, so the Model outlives OnClosed,
			// which disposes the Controller first.
			model.Dispose();
		}

		public MainForm(Model model)
		{
			this.model = model;
			InitializeComponent();

			uriList.Model = model;
			packageListView.Model = model;
			// The provider queries the database on each call, so the panel sees tags added since
			// start.
			bookmarkPanel.TagListProvider = new GetDistinctTags(this.GetDistinctTags);
			bookmarkPanel.BookmarkBannerClicked += new BookmarksClickedDelegate(bookmarkPanel_BookmarkBannerClicked);

			// Size, display mode and sort of the last run.
			ConfigFile config = ConfigFile.GetInstance();
			this.Size = (Size)config.Get("mainform.size", this.Size);
			uriList.DisplayItemMode = (UriListDisplayItemMode)config.Get("mainform.displaymode", UriListDisplayItemMode.PLAIN);

			// Reading Handle creates the window handle if needed; the Controller comes after
			// InitializeComponent and the model assignments because it takes the built views.
			controller = new Controller(model, uriList, packageListView, bookmarkPanel, packagePanel, this.Handle);
			// SetSortMode writes controller.SortMode, so it can only run once the Controller
			// exists.
			SetSortMode((UriListSortMode)config.Get("mainform.sortmode", UriListSortMode.NAME));
			controller.SortDirection = (UriListSortDirection)config.Get("mainform.sortdirection", UriListSortDirection.NORMAL);
			controller.DisplayModeChanged += new Controller.DisplayModeChangedDelegate(controller_DisplayModeChanged);
			// Called directly once, since the event was only just subscribed, to set the initial
			// menu checks and filter boxes.
			controller_DisplayModeChanged();
			controller.UpdateAll();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.uriList = new CustomControls.UriList();
			this.packageListView = new CustomControls.PackageListView();
			this.bookmarkPanel = new CustomControls.BookmarkPanel(this.model);
			this.packagePanel = new CustomControls.PackagePanel();
			this.leftPanel = new System.Windows.Forms.Panel();
			this.topPanel = new System.Windows.Forms.Panel();
			this.searchLabel = new System.Windows.Forms.Label();
			this.searchText = new System.Windows.Forms.TextBox();
			this.tagLabel = new System.Windows.Forms.Label();
			this.tagComboBox = new System.Windows.Forms.ComboBox();
			this.reverseMenuItem = new MenuItem("Re&verse Order", new System.EventHandler(this.reverseMenuItem_Click));
			this.viewMenuItem = new MenuItem("&View", new MenuItem[] {
				TaggedMenuItem("&Plain", new System.EventHandler(this.displayModeMenuItem_Click), UriListDisplayItemMode.PLAIN),
				TaggedMenuItem("&Detail", new System.EventHandler(this.displayModeMenuItem_Click), UriListDisplayItemMode.DETAIL),
				TaggedMenuItem("&Banner", new System.EventHandler(this.displayModeMenuItem_Click), UriListDisplayItemMode.BANNER),
				new MenuItem("-"),
				TaggedMenuItem("Sort by &Name", new System.EventHandler(this.sortModeMenuItem_Click), UriListSortMode.NAME),
				TaggedMenuItem("Sort by &Address", new System.EventHandler(this.sortModeMenuItem_Click), UriListSortMode.URI),
				TaggedMenuItem("Sort by &Rating", new System.EventHandler(this.sortModeMenuItem_Click), UriListSortMode.RATING),
				TaggedMenuItem("Sort by &History", new System.EventHandler(this.sortModeMenuItem_Click), UriListSortMode.HISTORY),
				TaggedMenuItem("Sort by &Frequency", new System.EventHandler(this.sortModeMenuItem_Click), UriListSortMode.FREQUENCY),
				new MenuItem("-"),
				this.reverseMenuItem});
			this.mainMenu = new System.Windows.Forms.MainMenu(new MenuItem[] {
				new MenuItem("&File", new MenuItem[] {
					new MenuItem("&New Package", new System.EventHandler(this.newPackageMenuItem_Click)),
					new MenuItem("&Delete Package", new System.EventHandler(this.deletePackageMenuItem_Click)),
					new MenuItem("&Send Packages by Email...", new System.EventHandler(this.sendPackagesMenuItem_Click)),
					new MenuItem("-"),
					new MenuItem("&Options...", new System.EventHandler(this.optionsMenuItem_Click))}),
				new MenuItem("&Tools", new MenuItem[] {
					new MenuItem("Check &Links", new System.EventHandler(this.checkLinksMenuItem_Click)),
					new MenuItem("Clear &History", new System.EventHandler(this.clearHistoryMenuItem_Click))}),
				this.viewMenuItem,
				new MenuItem("&Help", new MenuItem[] {
					new MenuItem("&Register...", new System.EventHandler(this.registerMenuItem_Click)),
					new MenuItem("&About Peer>Mark", new System.EventHandler(this.aboutMenuItem_Click))})});
			this.leftPanel.SuspendLayout();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			this.uriList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uriList.IntegralHeight = false;
			this.uriList.Name = "uriList";
			this.packageListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.packageListView.Name = "packageListView";
			this.packagePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.packagePanel.Name = "packagePanel";
			this.leftPanel.Controls.Add(this.packageListView);
			this.leftPanel.Controls.Add(this.packagePanel);
			this.leftPanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftPanel.Width = 240;
			this.bookmarkPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.bookmarkPanel.Name = "bookmarkPanel";
			this.searchLabel.Location = new System.Drawing.Point(8, 9);
			this.searchLabel.Size = new System.Drawing.Size(48, 16);
			this.searchLabel.Text = "Search:";
			this.searchText.Location = new System.Drawing.Point(56, 6);
			this.searchText.Name = "searchText";
			this.searchText.Size = new System.Drawing.Size(200, 20);
			this.searchText.TextChanged += new System.EventHandler(this.searchText_TextChanged);
			this.tagLabel.Location = new System.Drawing.Point(272, 9);
			this.tagLabel.Size = new System.Drawing.Size(32, 16);
			this.tagLabel.Text = "Tag:";
			this.tagComboBox.Location = new System.Drawing.Point(304, 6);
			this.tagComboBox.Name = "filterTagComboBox";
			this.tagComboBox.Size = new System.Drawing.Size(160, 21);
			this.tagComboBox.DropDown += new System.EventHandler(this.tagComboBox_DropDown);
			this.tagComboBox.TextChanged += new System.EventHandler(this.tagComboBox_TextChanged);
			this.topPanel.Controls.AddRange(new System.Windows.Forms.Control[] { this.tagComboBox, this.tagLabel, this.searchText, this.searchLabel });
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Height = 32;
			this.ClientSize = new System.Drawing.Size(960, 600);
			this.Controls.Add(this.uriList);
			this.Controls.Add(this.bookmarkPanel);
			this.Controls.Add(this.leftPanel);
			this.Controls.Add(this.topPanel);
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.Text = "Peer>Mark";
			this.leftPanel.ResumeLayout(false);
			this.topPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The Tag holds the enum value the item stands for; click handlers cast it back, and
		/// controller_DisplayModeChanged tells display items from sort items by its type.
		/// </summary>
		private static MenuItem TaggedMenuItem(string text, System.EventHandler onClick, object tag)
		{
			MenuItem menuItem = new MenuItem(text, onClick);
			menuItem.Tag = tag;
			return menuItem;
		}
		#endregion

		/// <summary>
		/// The settings are saved before controller.Dispose, as SortMode and SortDirection are read
		/// from the Controller.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			ConfigFile config = ConfigFile.GetInstance();
			config["mainform.size"] = this.Size;
			config["mainform.displaymode"] = uriList.DisplayItemMode;
			config["mainform.sortmode"] = controller.SortMode;
			config["mainform.sortdirection"] = controller.SortDirection;
			config.Save();
			controller.Dispose();
			base.OnClosed(e);
		}

		private string[] GetDistinctTags()
		{
			return DocPeer.GetDistinctTags(model.Connection);
		}

		/// <summary>
		/// Sorting by rating, history or frequency also shows that value in the list, as the
		/// launch messages do.
		/// </summary>
		private void SetSortMode(UriListSortMode sortMode)
		{
			controller.SortMode = sortMode;
			// NAME and URI leave DisplaySubMode untouched: going from RATING to NAME keeps the
			// rating sub mode on the list.
			switch(sortMode)
			{
				case UriListSortMode.RATING:
					uriList.DisplaySubMode = UriListDisplaySubMode.RATING;
					break;
				case UriListSortMode.HISTORY:
					uriList.DisplaySubMode = UriListDisplaySubMode.HISTORY;
					break;
				case UriListSortMode.FREQUENCY:
					uriList.DisplaySubMode = UriListDisplaySubMode.FREQUENCY;
					break;
			}
		}

		/// <summary>
		/// Brings the menu marks and the filter boxes in line with the list and the controller.
		/// </summary>
		private void controller_DisplayModeChanged()
		{
			foreach(MenuItem menuItem in viewMenuItem.MenuItems)
			{
				// Separators and the reverse item carry no Tag, so neither test matches them; the
				// reverse item is set below.
				if(menuItem.Tag is UriListDisplayItemMode)
					menuItem.Checked = menuItem.Tag.Equals(uriList.DisplayItemMode);
				else if(menuItem.Tag is UriListSortMode)
					menuItem.Checked = menuItem.Tag.Equals(controller.SortMode);
			}
			reverseMenuItem.Checked = controller.SortDirection == UriListSortDirection.REVERSE;
			// Setting Text raises TextChanged when the value differs, which writes the same value
			// back into the Controller's filter.
			searchText.Text = controller.FilterString;
			tagComboBox.Text = controller.FilterTag;
		}

		private void displayModeMenuItem_Click(object sender, System.EventArgs e)
		{
			uriList.DisplayItemMode = (UriListDisplayItemMode)((MenuItem)sender).Tag;
			controller_DisplayModeChanged();
			controller.UpdateUriList();
		}

		private void sortModeMenuItem_Click(object sender, System.EventArgs e)
		{
			SetSortMode((UriListSortMode)((MenuItem)sender).Tag);
			controller_DisplayModeChanged();
			controller.UpdateUriList();
		}

		private void reverseMenuItem_Click(object sender, System.EventArgs e)
		{
			controller.SortDirection = controller.SortDirection == UriListSortDirection.NORMAL ? UriListSortDirection.REVERSE : UriListSortDirection.NORMAL;
			controller_DisplayModeChanged();
			controller.UpdateUriList();
		}

		private void searchText_TextChanged(object sender, System.EventArgs e)
		{
			controller.FilterString = searchText.Text;
		}

		private void tagComboBox_DropDown(object sender, System.EventArgs e)
		{
			// Refilled on every drop-down, so tags added since the last opening appear.
			tagComboBox.Items.Clear();
			tagComboBox.Items.AddRange(GetDistinctTags());
		}

		private void tagComboBox_TextChanged(object sender, System.EventArgs e)
		{
			controller.FilterTag = tagComboBox.Text;
		}

		/// <summary>
		/// The new package is named by editing its label at once.
		/// </summary>
		private void newPackageMenuItem_Click(object sender, System.EventArgs e)
		{
			Package package = new Package();
			package.Name = "New Package";
			package.Icon = package.Name + ".gif";
			package.Notes = "";
			model.Connection.beginTransaction();
			PackagePeerBase.Insert(model.Connection, package);
			model.Connection.commit();
			// The list is reloaded first so the new package has an item; BeginEdit then lets the
			// user type its name.
			controller.UpdatePackageListView();
			// The search relies on package.Id as the insert left it to find the new row.
			foreach(ListViewItem item in packageListView.Items)
			{
				if(((Package)item.Tag).Id == package.Id)
				{
					item.BeginEdit();
				}
			}
		}

		private void deletePackageMenuItem_Click(object sender, System.EventArgs e)
		{
			// Copied first because RemoveItem changes SelectedItems, which the loop would
			// otherwise enumerate while it changes.
			foreach(ListViewItem item in new ArrayList(packageListView.SelectedItems))
			{
				packageListView.RemoveItem(item);
			}
			controller.UpdateAll();
		}

		private void sendPackagesMenuItem_Click(object sender, System.EventArgs e)
		{
			IList packages = new ArrayList();
			foreach(ListViewItem item in packageListView.SelectedItems)
			{
				packages.Add(item.Tag);
			}
			if(packages.Count == 0)
			{
				MessageBox.Show(this, "Select the packages to send first.", "Send Packages", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			SendPackagesForm form = new SendPackagesForm(model, packages);
			form.ShowDialog(this);
			form.Dispose();
		}

		private void optionsMenuItem_Click(object sender, System.EventArgs e)
		{
			UserForm form = new UserForm(model, controller);
			form.ShowDialog(this);
			form.Dispose();
		}

		private void checkLinksMenuItem_Click(object sender, System.EventArgs e)
		{
			// Checks the bookmarks now shown in the bookmark panel; a banner click checks only the
			// docs it names.
			CheckLinks(bookmarkPanel.Bookmarks);
		}

		private void bookmarkPanel_BookmarkBannerClicked(object sender, BookmarksClickedEventArgs args)
		{
			CheckLinks(args.Docs);
		}

		private void CheckLinks(IList docs)
		{
			BannerExtractionForm form = new BannerExtractionForm(model.Connection, docs);
			form.ShowDialog(this);
			form.Dispose();
			// Refreshed after the dialog, which was given the model's connection and may have
			// changed the docs.
			controller.UpdateAll();
		}

		private void clearHistoryMenuItem_Click(object sender, System.EventArgs e)
		{
			controller.ClearHistory();
		}

		private void registerMenuItem_Click(object sender, System.EventArgs e)
		{
			RegistrationForm form = new RegistrationForm();
			form.ShowDialog(this);
			form.Dispose();
		}

		private void aboutMenuItem_Click(object sender, System.EventArgs e)
		{
			AboutForm form = new AboutForm();
			form.ShowDialog(this);
			form.Dispose();
		}
	}
}
