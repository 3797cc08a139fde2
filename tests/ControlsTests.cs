/*
 * Drives the bookmark manager's WinForms controls as a user would and checks the events they raise
 * and what reaches the Doc or Package objects and the database. Each test builds a fresh model
 * from TestEnv, adds rows through the shared helpers, shows the control and works it through
 * clicks, typing and the controls' protected event methods. Exceptions that reach
 * Application.ThreadException while a test runs collect in one static list. Some tests assert that
 * this list is empty. The list is shared by every test in the class and never cleared, so an
 * exception from one test also fails any later test that checks the list. The registration tests
 * move the stored first-run date through SetFirstRun, so their outcome depends on
 * Registration.TRIAL_DAYS.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CustomControls;
using Microsoft.Win32;
using MiveLinDomain;
using MiveLinDomain.Database;
using Xunit;
using static PeerMark.Tests.DatabaseTests;

using static PeerMark.Tests.Ui;

namespace PeerMark.Tests
{
	/// <summary>
	/// Controls and dialogs in shown windows on a real database. Input goes through the controls'
	/// own event methods; message boxes and file dialogs are answered from a timer.
	/// </summary>
	public class ControlsTests
	{
		/// <summary>
		/// Exceptions thrown in event handlers run by the message loop land here instead of failing
		/// the test that caused them, so a test has to assert this list to see them.
		/// </summary>
		static readonly List<Exception> errors = new List<Exception>();

		/// <summary>
		/// A static constructor adds the handler once per type. Adding it in each test would stack
		/// handlers, and one exception would then be recorded several times.
		/// </summary>
		static ControlsTests()
		{
			Application.ThreadException += (s, e) => errors.Add(e.Exception);
		}

		/// <summary>The Edit menu at p, then the editor it shows there.</summary>
		static T EditAt<T>(UriList list, Point p) where T : Control
		{
			// Single fails the test when no editor of type T is visible or when an earlier editor
			// of that type is still showing, so each edit has to be committed before the next one
			// starts.
			Click(list, p, MouseButtons.Right);
			list.ContextMenu.MenuItems[0].PerformClick();
			return list.Controls.OfType<T>().Single(c => c.Visible);
		}

		[Fact]
		public void UriListShowsBookmarkIdsInEveryMode()
		{
			Model model = TestEnv.NewModel();
			Doc a = AddDoc(model.Connection, "http://a/", 2, 3, DateTime.Now.AddDays(-9), "work");
			Doc b = AddDoc(model.Connection, "http://b/", 0, 1, DateTime.Now);
			b.Note = string.Concat(Enumerable.Repeat("A note long enough to wrap over more than one line in the detail row. ", 3));
			model.Connection.beginTransaction();
			DocPeerBase.Update(model.Connection, b);
			// The stored 300x60 image gives b a picture for BANNER mode.
			DocPeerBase.UpdateImage(model.Connection, b.Id, new Bitmap(300, 60));
			model.Connection.commit();
			UriList list = Shown(new UriList());
			list.Model = model;
			List<int> drawn = new List<int>();
			list.DrawItem += (s, e) => drawn.Add(e.Index);

			// Nine mode combinations. Each one rebuilds the list the same way: a group header at
			// index 0, a added as a Doc and b added by id, so both add paths get drawn.
			foreach (UriListDisplayItemMode mode in new[] { UriListDisplayItemMode.PLAIN, UriListDisplayItemMode.DETAIL, UriListDisplayItemMode.BANNER })
				foreach (UriListDisplaySubMode sub in new[] { UriListDisplaySubMode.RATING, UriListDisplaySubMode.FREQUENCY, UriListDisplaySubMode.HISTORY })
				{
					list.DisplayItemMode = mode;
					list.DisplaySubMode = sub;
					list.Items.Clear();
					list.Items.Add("Group");
					list.AddDoc(a);
					list.AddDocId(b.Id);
					drawn.Clear();
					list.Refresh();
					// Distinct allows Refresh to draw an item more than once. The check only
					// requires that indices 0, 1 and 2 are each drawn and that nothing else is.
					Assert.Equal(new[] { 0, 1, 2 }, drawn.Distinct().OrderBy(i => i));
					if (mode == UriListDisplayItemMode.DETAIL)
						Assert.True(list.GetItemRectangle(2).Height > list.GetItemRectangle(1).Height);
				}
			// Row 0, the header, is selected too, yet only the two bookmark ids come back, in list
			// order.
			for (int i = 0; i < 3; i++) list.SetSelected(i, true);
			Assert.Equal(new ArrayList { a.Id, b.Id }, list.SelectedDocIds);
			Assert.Empty(errors);
		}

		[Fact]
		public void EditingARowSavesTheBookmarkAndDoubleClickOpensIt()
		{
			Model model = TestEnv.NewModel();
			Doc a = AddDoc(model.Connection, "http://a/", 1, 1, DateTime.Now);
			Doc b = AddDoc(model.Connection, "http://b/", 2, 1, DateTime.Now);
			UriList list = Shown(new UriList());
			list.Model = model;
			list.DisplayItemMode = UriListDisplayItemMode.DETAIL;
			list.Items.Add("Group");
			list.AddDocId(a.Id);
			list.AddDocId(b.Id);
			list.Refresh();
			List<string> changed = new List<string>();
			list.ItemChanged += (s, e) => changed.Add(e.Index + ":" + e.Doc.Id);
			string url = null;
			list.HyperlinkClicked += (s, e) => url = e.Url;

			Rectangle row = list.GetItemRectangle(1);
			// Each tuple is an offset from the left and top of row 1 (bookmark a) and the text to
			// type there: name at (100,5), tag at (100,25), note near the right edge. The editor
			// commits on Enter, sent as a KeyPress of '\r'.
			foreach (var edit in new[] { Tuple.Create(100, 5, "new name"), Tuple.Create(100, 25, "new tag"), Tuple.Create(row.Width - 30, 10, "new note") })
			{
				TextBox editor = EditAt<TextBox>(list, new Point(row.X + edit.Item1, row.Y + edit.Item2));
				editor.Text = edit.Item3;
				On(editor, "OnKeyPress", new KeyPressEventArgs('\r'));
			}
			Rating stars = EditAt<Rating>(list, new Point(row.X + 10, row.Y + 5));
			// The click lands at x = 1 + 3 * 15 + 5 = 51, which the test pairs with rank 4.
			Click(stars, new Point(1 + 3 * 15 + 5, 8));
			Doc saved = DocPeerBase.Load(model.Connection, a.Id);
			Assert.Equal(new object[] { "new name", "new tag", "new note", 4 }, new object[] { saved.Name, saved.Tag, saved.Note, saved.Rank });
			// The four edits (name, tag, note, rating) raise four ItemChanged events, all for
			// index 1 and bookmark a. Bookmark b keeps the name AddDoc gave it.
			Assert.Equal(Enumerable.Repeat("1:" + a.Id, 4), changed);
			Assert.Equal("n http://b/", DocPeerBase.Load(model.Connection, b.Id).Name);

			// A double click, with a click count of 2, on row 2 raises HyperlinkClicked with b's
			// URL.
			Click(list, new Point(row.X + 100, list.GetItemRectangle(2).Y + 5), MouseButtons.Left, 2);
			Assert.Equal("http://b/", url);
			list.DisplayItemMode = UriListDisplayItemMode.BANNER;
			// b is removed and added again so that its row is rebuilt for BANNER mode. The click
			// then goes 50 pixels from the right end of the row width measured in DETAIL mode.
			list.Items.RemoveAt(2);
			list.AddDocId(b.Id);
			list.Refresh();
			url = null;
			Click(list, new Point(row.Right - 50, list.GetItemRectangle(2).Y + 10), MouseButtons.Left, 2);
			Assert.Equal("http://b/", url);
			Assert.Empty(errors);
		}

		[Fact]
		public void BookmarkPanelRaisesChangesOfExactlyTheChangedBookmarks()
		{
			Model model = TestEnv.NewModel();
			Doc a = AddDoc(model.Connection, "http://a/", 3, 1, DateTime.Now, "work");
			Doc b = AddDoc(model.Connection, "http://b/", 3, 1, DateTime.Now, "home");
			BookmarkPanel panel = Shown(new BookmarkPanel(model), 240, 456);
			IList last = null;
			BookmarkDetailChangedDelegate record = (s, e) => last = e.Docs;
			panel.BookmarkNameChanged += record; panel.BookmarkUriChanged += record; panel.BookmarkNoteChanged += record;
			panel.BookmarkTagChanged += record; panel.BookmarkRankChanged += record;
			TextBox name = Find<TextBox>(panel, "nameText"), uri = Find<TextBox>(panel, "urlText"), notes = Find<TextBox>(panel, "notesText");
			ComboBox tag = Find<ComboBox>(panel, "tagComboBox");
			Rating rating = Find<Rating>(panel, "rating");

			// The two bookmarks differ in name, URL and tag, so those fields show "Various
			// values". The notes are empty for both and the rank is 3 for both, so those show as
			// they are.
			panel.Bookmarks = new ArrayList { a, b };
			Assert.Equal(new object[] { "Various values", "Various values", "Various values", "", 3 }, new object[] { name.Text, uri.Text, tag.Text, notes.Text, rating.Points });
			// The typed name is already a's name, so the change event carries only b. Likewise,
			// the tag "home" is already b's, so its event carries only a. The new notes differ
			// from both bookmarks, so that event carries both.
			Type(name, "n http://a/");
			Assert.Equal(new[] { b }, last.Cast<Doc>());
			Type(tag, "home");
			Assert.Equal(new[] { a }, last.Cast<Doc>());
			Type(notes, "both");
			Assert.Equal(2, last.Count);
			// The click at x = 3 + 4 * 18 + 5 = 80 is expected to set rank 5 on both bookmarks.
			Click(rating, new Point(3 + 4 * 18 + 5, 10));
			Assert.Equal(new object[] { 5, 5 }, new object[] { a.Rank, b.Rank });
			Assert.Equal(2, last.Count);

			panel.Bookmarks = new ArrayList { a };
			// Shown alone, a's fields show the name and tag typed above.
			Assert.Equal(new[] { "n http://a/", "http://a/", "home" }, new[] { name.Text, uri.Text, tag.Text });
			last = null;
			uri.Text = "not an address";
			CancelEventArgs check = new CancelEventArgs();
			// A text that is not an address shows one "Invalid Input" box, cancels validation and
			// puts back the previous URL. A valid URL typed afterwards is saved on a.
			Assert.Equal(new[] { "Invalid Input" }, Answering(() => On(uri, "OnValidating", check)));
			Assert.True(check.Cancel);
			Assert.Equal("http://a/", uri.Text);
			Type(uri, "http://c/");
			Assert.Equal(new[] { a }, last.Cast<Doc>());
			Assert.Equal("http://c/", a.Uri);
		}

		[Fact]
		public void PackageListViewListsRenamesDeletesAndTakesDrops()
		{
			Model model = TestEnv.NewModel();
			// Mine gets the red icon file written below. Other names an icon file that does not
			// exist, so its icon is checked only for not being red.
			Package mine = AddPackage(model.Connection, "Mine", "redicon.png");
			Package other = AddPackage(model.Connection, "Other", "nosuchicon.gif");
			Doc doc = AddDoc(model.Connection, "http://a/", 1, 1, DateTime.Now);
			model.Connection.beginTransaction();
			PackageListPeer.AppendDocToPackage(model.Connection, mine, doc);
			model.Connection.commit();
			string icons = Util.PathTool.GetPath("package.images.user", "packageimages");
			Directory.CreateDirectory(icons);
			Bitmap red = new Bitmap(32, 32);
			using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
			red.Save(Path.Combine(icons, "redicon.png"), System.Drawing.Imaging.ImageFormat.Png);

			PackageListView view = Shown(new PackageListView());
			view.Model = model;
			view.View = View.LargeIcon;
			view.AddPackage(mine);
			view.AddPackage(other);
			// Each item shows the package name followed by its bookmark count. Mine holds the one
			// appended bookmark.
			Assert.Equal(new[] { "Mine (1)", "Other (0)" }, view.Items.Cast<ListViewItem>().Select(i => i.Text));
			Func<int, Color> iconColor = i => ((Bitmap)view.SmallImageList.Images[view.Items[i].ImageIndex]).GetPixel(8, 8);
			Assert.Equal(Color.Red.ToArgb(), iconColor(0).ToArgb());
			Assert.NotEqual(Color.Red.ToArgb(), iconColor(1).ToArgb());

			PackageChangedEventArgs renamed = null;
			view.PackageChanged += (s, e) => renamed = e;
			// The edited label keeps the count suffix, but the package is renamed to "Alpha"
			// without it.
			On(view, "OnAfterLabelEdit", new LabelEditEventArgs(0, "Alpha (1)"));
			Assert.Equal("Alpha", renamed.Package.Name);
			Assert.Equal("Alpha (1)", view.Items[0].Text);

			long dropped = 0;
			string data = null;
			view.DropOnPackageIcon += (s, e) => { dropped = e.Package; data = (string)e.Data.GetData(DataFormats.StringFormat); };
			Rectangle item = view.GetItemRect(1);
			Point screen = view.PointToScreen(new Point(item.X + item.Width / 2, item.Y + item.Height / 2));
			// DragEventArgs take screen coordinates, so the centre of item 1 is converted with
			// PointToScreen. The drop is expected to name Other's id and pass the string data on
			// unchanged.
			DragEventArgs drop = new DragEventArgs(new DataObject(DataFormats.StringFormat, "Doc.IdList=" + doc.Id), 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.None);
			On(view, "OnDragOver", drop);
			Assert.Equal(DragDropEffects.Move, drop.Effect);
			On(view, "OnDragDrop", drop);
			Assert.Equal(((Package)view.Items[1].Tag).Id, dropped);
			Assert.Equal("Doc.IdList=" + doc.Id, data);

			Package deleted = null;
			view.PackageDeleted += (s, e) => deleted = e.Package;
			view.RemoveItem(view.Items[0]);
			Assert.Equal(mine.Id, deleted.Id);
			Assert.Single(view.Items);
		}

		[Fact]
		public void PackagePanelRaisesNameAndNotesChanges()
		{
			Model model = TestEnv.NewModel();
			Package p = AddPackage(model.Connection, "p"), q = AddPackage(model.Connection, "q");
			// Both packages now share p's notes, so only the name differs between them.
			q.Notes = p.Notes;
			PackagePanel panel = Shown(new PackagePanel(), 240, 184);
			IList names = null, notes = null;
			panel.PackageNameChanged += (s, e) => names = e.Packages;
			panel.PackageMessageChanged += (s, e) => notes = e.Packages;
			TextBox name = Find<TextBox>(panel, "nameText"), text = Find<TextBox>(panel, "notesText");

			panel.Packages = new ArrayList { p, q };
			Assert.Equal(new[] { "Various values", "notes of p" }, new[] { name.Text, text.Text });
			// Typing "q" changes only p, because q already has that name. The new notes differ
			// from both packages, so that event carries p and q.
			Type(name, "q");
			Type(text, "new notes");
			Assert.Equal(new[] { p }, names.Cast<Package>());
			Assert.Equal(new[] { p, q }, notes.Cast<Package>());
			Assert.Equal(new[] { "q", "new notes" }, new[] { p.Name, q.Notes });
		}

		[Fact]
		public void OptionPanelsKeepTheirValuesAndRaiseTheirEvents()
		{
			HistoryOptionsPanel history = Shown(new HistoryOptionsPanel());
			// 30 is read back as 7 while 0 is kept as set, so the property does not store every
			// value it is given.
			history.DaysOfHistory = 30;
			Assert.Equal(7, history.DaysOfHistory);
			history.DaysOfHistory = 0;
			Assert.Equal(0, history.DaysOfHistory);

			ConfigureEmailPanel email = Shown(new ConfigureEmailPanel());
			Panel sub = Find<Panel>(email, "subPanel");
			email.Host = "smtp.example.org";
			email.RequiresAuthentication = true;
			email.AccountName = "me";
			email.ProxyPortNumber = 8080;
			// Each switch replaces the single child of subPanel. The values set before the
			// switches are still there after both.
			email.UsePeerEmailServer = false;
			Assert.IsType<EmailServerSubPanel>(sub.Controls.Cast<Control>().Single());
			email.UsePeerEmailServer = true;
			Assert.IsType<EmailProxySubPanel>(sub.Controls.Cast<Control>().Single());
			Assert.Equal(new object[] { "smtp.example.org", true, "me", 8080 }, new object[] { email.Host, email.RequiresAuthentication, email.AccountName, email.ProxyPortNumber });

			EmailProxySubPanel proxy = Shown(new EmailProxySubPanel());
			TextBox port = Find<TextBox>(proxy, "portNumberText");
			// Port 0 is rejected with one "Invalid Port Number" box, and validation is cancelled.
			port.Text = "0";
			CancelEventArgs check = new CancelEventArgs();
			Assert.Equal(new[] { "Invalid Port Number" }, Answering(() => On(port, "OnValidating", check)));
			Assert.True(check.Cancel);

			ImportFavoritesOptionsPanel favorites = Shown(new ImportFavoritesOptionsPanel());
			int pushed = 0;
			favorites.ImportButtonPushed += (s, e) => pushed++;
			Find<Button>(favorites, "importButton").PerformClick();
			Assert.Equal(1, pushed);
		}

		[Fact]
		public void ImportAndExportRunOnlyWithinTheTrial()
		{
			Model model = TestEnv.NewModel();
			string data = Util.PathTool.GetPath("mivelin.databasefile", "mivelin.db");
			Directory.CreateDirectory(Path.GetDirectoryName(data));
			// This bookmark exists only in the database file at the user path, not in model. The
			// export at 1143 is expected to contain it.
			Model user = new Model(TestEnv.Schema, data);
			AddDoc(user.Connection, "http://exported.example/", 1, 1, DateTime.Now);
			user.Dispose();
			ImportExportOptionsPanel panel = Shown(new ImportExportOptionsPanel(model));
			Button import = Find<Button>(panel, "importFromXml"), export = Find<Button>(panel, "exportToXml");
			int finished = 0;
			panel.ImportFinished += (s, e) => finished++;
			string file = TestEnv.TempFile("export.xml");

			// With the first run TRIAL_DAYS + 1 days ago, each button shows only a "Trial Version"
			// box and no export file is written.
			SetFirstRun(DateTime.Now.AddDays(-Registration.TRIAL_DAYS - 1));
			Assert.Equal(new[] { "Trial Version", "Trial Version" }, Answering(() => { import.PerformClick(); export.PerformClick(); }, file));
			Assert.False(File.Exists(file));

			SetFirstRun(DateTime.Now);
			// Within the trial, each button opens its file dialog, which is answered with file,
			// and then shows a confirmation box. The import then raises ImportFinished once.
			Assert.Equal(new[] { "Peer>Mark Export File", "Peer>Mark" }, Answering(export.PerformClick, file));
			Assert.Contains("http://exported.example/", File.ReadAllText(file));
			Assert.Equal(new[] { "Peer>Mark Import File", "Peer>Mark" }, Answering(import.PerformClick, file));
			Assert.Equal(1, finished);
		}

		[Fact]
		public void MostUsedCellDrawsTheTopScoreAtItsRightEnd()
		{
			// Scores 1 to 3 at spacing 25.6: the cell is (1 + 8) * 2 + 51.2 + 1 = 70 wide.
			Bitmap cell = new Bitmap(200, 30);
			using (Graphics g = Graphics.FromImage(cell))
			{
				g.Clear(Color.White);
				GraphicsUtil.DisplayMostUsedCell(g, 0, 0, 13, 8, 2, 25.6, 1, 3, 3, Color.Blue, 2, Color.Black, 1, Color.Yellow, Color.Red, Color.Red, 0);
			}
			// This collects every column holding a pure red pixel. The last such column has to
			// fall between 55 and 69, inside the 70-pixel cell.
			List<int> red = Enumerable.Range(0, 200).Where(x => Enumerable.Range(0, 30).Any(y => cell.GetPixel(x, y).ToArgb() == Color.Red.ToArgb())).ToList();
			Assert.NotEmpty(red);
			Assert.InRange(red.Max(), 55, 69);
		}

		[Fact]
		public void ImportAndExportTellTheirFailures()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Util.PathTool.GetPath("mivelin.databasefile", "mivelin.db")));
			string broken = TestEnv.TempFile("broken.xml");
			// The package element is cut off, so this file is not well-formed XML.
			File.WriteAllText(broken, "<export><doc uri='http://half/' rank='1' /><package name='cut'");
			// The three waiters get a missing file, the truncated file and an output path under a
			// missing folder. Each one shows exactly one failure box.
			Assert.Equal(new[] { "Import Failed" }, Answering(new ImportExportWaiter(broken + ".missing").Import));
			Assert.Equal(new[] { "Import Failed" }, Answering(new ImportExportWaiter(broken).Import));
			Assert.Equal(new[] { "Export Failed" }, Answering(new ImportExportWaiter(Path.Combine(broken + ".missing", "out.xml")).Export));
		}

		[Fact]
		public void TrialStartsOnFirstRunExpiresAndNoKeyIsAccepted()
		{
			// With no stored date, a new Registration starts a trial dated today. A second
			// instance reads the same date back, so the date has been stored.
			SetFirstRun(null);
			Registration reg = new Registration();
			Assert.Equal(new object[] { Registration.STATUS_TRIAL, DateTime.Now.Date }, new object[] { reg.Status, reg.FirstRunDate });
			Assert.Equal(DateTime.Now.Date, new Registration().FirstRunDate);

			// Exactly TRIAL_DAYS days after the first run already counts as expired.
			SetFirstRun(DateTime.Now.AddDays(-Registration.TRIAL_DAYS));
			Assert.Equal(Registration.STATUS_TRIALEXPIRED, new Registration().Status);
			RegistrationForm form = new RegistrationForm();
			form.Show();
			Find<TextBox>(form, "keyText").Text = "ABCD-EFGH-1234-5678";
			Find<Button>(form, "registerButton").PerformClick();
			// The key is refused, and the status is still expired when read again.
			Assert.Contains("not accepted", Find<Label>(form, "statusLabel").Text);
			Assert.Equal(Registration.STATUS_TRIALEXPIRED, new Registration().Status);
			form.Close();
		}
	}
}
