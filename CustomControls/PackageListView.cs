/*
 * A ListView that shows packages as icons labelled with their name and a count from
 * PackageListPeer. It caches one image per distinct icon name and lets the user rename packages in
 * place or drop string data onto a package. Model must be set before AddPackage or a rename,
 * because both read model.Connection to get the count. Renames, removals and drops are reported
 * through PackageChanged, PackageDeleted and DropOnPackageIcon. The view changes only the Package
 * object and its own items, leaving any storage to those handlers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

using MiveLinDomain;
using Util;

namespace CustomControls
{
	/// <summary>
	/// View for MiveLinDomain.Package objects.
	/// </summary>
	public class PackageListView : System.Windows.Forms.ListView
	{
		/// <summary>
		/// Raised after a rename, with the item index and the package whose Name has already been
		/// set to the new text.
		/// </summary>
		public event PackageChangedDelegate PackageChanged;
		/// <summary>
		/// Raised by RemoveItem after the item has left the list.
		/// </summary>
		public event PackageDeletedDelegate PackageDeleted;
		public event DropOnPackageDelegate DropOnPackageIcon;

		#region Component Designer generated code
		private System.Windows.Forms.ImageList smallImages;
		private System.Windows.Forms.ImageList largeImages;
        private System.Windows.Forms.HelpProvider helpProvider1;
		private System.ComponentModel.IContainer components;
		#endregion

		private void PackageListView_DragDrop(object sender, DragEventArgs e)
		{
			// Drag coordinates arrive in screen space and must be converted to client space before
			// hit-testing; a drop on empty space raises nothing.
			Point p = PointToClient(new Point(e.X,e.Y));
			ListViewItem item = GetItemAt(p.X,p.Y);
			if (item!=null && DropOnPackageIcon!=null)
			{
				DropOnPackageIcon(this,new DropOnPackageArgs(e.Data, ((MiveLinDomain.Package)item.Tag).Id));
			}
		}

		private void PackageListView_DragOver(object sender, DragEventArgs e)
		{
			Point p = PointToClient(new Point(e.X,e.Y));
			ListViewItem item = GetItemAt(p.X,p.Y);
			// Only string data starting with "Doc.IdList=" over an item gets the Move effect.
			// WinForms raises DragDrop only when the last effect was not None, so this check is
			// the filter that DragDrop relies on.
			if (item!=null && e.Data.GetDataPresent(DataFormats.StringFormat,true))
			{
				string data = (string) e.Data.GetData(DataFormats.StringFormat,true);
				if (data.StartsWith("Doc.IdList="))
					e.Effect = DragDropEffects.Move;
				else
					e.Effect = DragDropEffects.None;
			}
			else
				e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Maps an icon name to its index in both image lists; the two lists always grow together,
		/// so one index fits both.
		/// </summary>
		ListDictionary imageMap;
		MiveLinDomain.Model model;

		public PackageListView()
		{
			InitializeComponent();

            // Replaces the designer's bare help file name with a path resolved through PathTool.
            helpProvider1.HelpNamespace = PathTool.GetPath("helpfile", "help_mark.chm");
			SmallImageList = smallImages;
			LargeImageList = largeImages;
			imageMap = new ListDictionary();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
			this.smallImages = new System.Windows.Forms.ImageList(this.components);
			this.largeImages = new System.Windows.Forms.ImageList(this.components);
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			// 
			// smallImages
			// 
			this.smallImages.ImageSize = new System.Drawing.Size(16, 16);
			this.smallImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// largeImages
			// 
			this.largeImages.ImageSize = new System.Drawing.Size(32, 32);
			this.largeImages.TransparentColor = System.Drawing.Color.Transparent;
		    // 
		    // helpProvider1
		    // 
		    this.helpProvider1.HelpNamespace = "help_mark.chm";
            this.helpProvider1.SetHelpKeyword(this, "CreatingPackages.html");
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
			this.LabelEdit = true;
            this.helpProvider1.SetShowHelp(this, true);
			this.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.AllowDrop = true;
			this.DragOver += new System.Windows.Forms.DragEventHandler(this.PackageListView_DragOver);
			this.DragDrop += new System.Windows.Forms.DragEventHandler(this.PackageListView_DragDrop);
		}
		#endregion

		public void RemoveItem(ListViewItem item)
		{
			// The Tag is read before removal so the event can still carry the package.
			MiveLinDomain.Package package = (MiveLinDomain.Package)item.Tag;
			Items.Remove(item);
			if (PackageDeleted!=null)
				PackageDeleted(this,new PackageDeletedEventArgs(package));
		}

		public void AddPackage(MiveLinDomain.Package package)
		{
			string label = package.Name;

			// Each icon name is loaded once; later packages with the same icon reuse the cached
			// index.
			if (!imageMap.Contains(package.Icon))
			{
				Image img;
				try 
				{
					img = PathTool.GetIconImage(package.Icon);
				}
				catch (Exception)
				{
					img = null;
				}
				// If loading threw or returned null, a green "?" is drawn centred at (16,16) on a
				// blank 32x32 bitmap instead.
				if (img==null)
				{
					img = new Bitmap(32,32);
					using (Graphics g = Graphics.FromImage(img))
					using (StringFormat format = new StringFormat())
					using (Font font = new Font("TimesNewRoman",26))
					using (SolidBrush brush = new SolidBrush(Color.Green))
					{
						format.Alignment = StringAlignment.Center;
						format.LineAlignment = StringAlignment.Center;
						g.DrawString("?",font,brush,16,16,format);
					}
				}
				// Each list gets its own scaled copy, so the source image can be disposed right
				// after.
				smallImages.Images.Add(new Bitmap(img,smallImages.ImageSize));
				largeImages.Images.Add(new Bitmap(img,largeImages.ImageSize));
				img.Dispose();
				// Count-1 is the index just added to smallImages, which is also the new index in
				// largeImages.
				imageMap.Add(package.Icon,smallImages.Images.Count-1);
			}
			int count = PackageListPeer.GetCountByPackage(model.Connection, package);
			// For example "Work (12)"; the rename handler strips this suffix before saving the
			// name.
			label = package.Name + " (" +count+ ")";
			ListViewItem item = new ListViewItem(label, (int)imageMap[package.Icon]);
			item.Tag = package;
			Items.Add(item);
		}

		#region Properties
		/// <summary>
		/// Write-only; if it is never set, AddPackage and renames fail when they read
		/// model.Connection.
		/// </summary>
		public MiveLinDomain.Model Model
		{
			set
			{
				model = value;
			}
		}
		#endregion

		/// <summary>
		/// This method is called after the user edits the name of a package.
		/// </summary>
		protected override void OnAfterLabelEdit(LabelEditEventArgs args)
		{
			// A null label, or one blank once trimmed (Mono hands on the Enter as a newline), means
			// the edit was cancelled or blank, so the name and the label are left unchanged.
			if (args.Item<0 || args.Item>=Items.Count || args.Label==null || args.Label.Trim().Equals(""))
			{
				// Cancelling keeps the item's previous text.
				args.CancelEdit = true;
				return;
			}
		    
			// remove the count
		    string newlabel = Regex.Replace(args.Label,@"\s*\(\d+\)\s*$","").Trim();

			// By this point newlabel has lost any trailing "(digits)" the user left in, so "Travel
			// (12) " becomes "Travel".
			int index = args.Item;
			MiveLinDomain.Package package = (MiveLinDomain.Package)Items[index].Tag;
			package.Name = newlabel;
			// Handlers already see the new name on the package.
			if (PackageChanged!=null)
				PackageChanged(this,new PackageChangedEventArgs(index, package));

			// The count is looked up again so the rebuilt label shows the current number.
			int count = PackageListPeer.GetCountByPackage(model.Connection, package);
			ListViewItem item = Items[index];
			item.Text = newlabel + " (" +count+ ")";

			// it will automatically sort the new label, which messes us up,
			// so we have to sort the list manually and cancel the edit.
			Sort();
			// Without this, the control would apply args.Label over the text just set and lose the
			// count suffix that was rebuilt above.
			args.CancelEdit = true;
		}
	}
}
