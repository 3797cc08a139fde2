/*
 * Drives the whole desktop program: each test points the database and config paths at its own
 * profile directory, seeds data through a separate Model on that database file, then calls
 * MainForm.Main and acts on the window from inside its message loop. Run and Modal use Windows
 * Forms timers, which tick on the UI thread, to find the shown main or new modal window. They run
 * the test body there, capture any exception and rethrow it once the loop returns. Unhandled
 * UI-thread exceptions are gathered in a static list that Run requires to be empty. Clearing
 * ConfigFile's singleton by reflection stands for a program restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Client;
using CustomControls;
using Microsoft.Win32;
using MiveLinDomain;
using ThreadMessaging;
using Util;
using Xunit;
using static PeerMark.Tests.DatabaseTests;
using static PeerMark.Tests.Ui;

namespace PeerMark.Tests
{
	/// <summary>
	/// The desktop program started by its Main on a profile of each test's own, driven from its
	/// message loop through the window's menus and controls.
	/// </summary>
	public class ProgramTests : IDisposable
	{
		static readonly List<Exception> errors = new List<Exception>();
		/// <summary>
		/// Subscribed once, in the static constructor; Run clears the list before each start.
		/// </summary>
		static ProgramTests() { Application.ThreadException += (s, e) => errors.Add(e.Exception); }

		readonly string profile;
		Model data;

		public ProgramTests()
		{
			// Makes sure the program's key exists under the current user before Main runs.
			Registry.CurrentUser.CreateSubKey(@"Software\LanneNo\MiveLin").Close();
			// The profile lies beside this test's temporary files, in the directory TempFile
			// gives.
			profile = Path.Combine(Path.GetDirectoryName(TestEnv.TempFile("x")), "profile");
			// Both overrides stay in force until Dispose clears them.
			PathTool.SetPathOverride("mivelin.databasefile", Path.Combine(profile, "mivelin.db"));
			PathTool.SetPathOverride("config.dat", Path.Combine(profile, "config.dat"));
			// Drops any ConfigFile loaded by an earlier test so this profile's file is used.
			NewProcess();
		}

		public void Dispose()
		{
			PathTool.ClearPathOverride("mivelin.databasefile");
			PathTool.ClearPathOverride("config.dat");
			// The Model exists only if the test touched Data.
			if (data != null) data.Dispose();
		}

		/// <summary>As in a new process, config.dat is read again.</summary>
		static void NewProcess() { typeof(ConfigFile).GetField("singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null); }

		/// <summary>The profile's database, as another program sees it.</summary>
		Model Data
		{
			get
			{
				// Created on first use, after making the profile directory, since the program may
				// not have run on this profile yet.
				if (data == null) { Directory.CreateDirectory(profile); data = new Model(TestEnv.Schema, Path.Combine(profile, "mivelin.db")); }
				return data;
			}
		}

		Doc Bookmark(string name, string uri, int rank, double timesUsed = 1, int daysAgo = 0, string tag = "")
		{
			// daysAgo moves the last-used date back that many days; rank, timesUsed and tag go to
			// AddDoc unchanged.
			Doc doc = AddDoc(Data.Connection, uri, rank, timesUsed, DateTime.Now.AddDays(-daysAgo), tag);
			doc.Name = name;
			Data.Connection.beginTransaction();
			// The name is set after AddDoc and saved in a transaction of its own.
			DocPeerBase.Update(Data.Connection, doc);
			Data.Connection.commit();
			return doc;
		}

		void Pack(string name, Doc doc)
		{
			Package package = AddPackage(Data.Connection, name);
			Data.Connection.beginTransaction();
			PackageListPeer.AppendDocToPackage(Data.Connection, package, doc);
			Data.Connection.commit();
		}

		/// <summary>Runs Main(args); job runs in its message loop once the window shows, then the window closes.</summary>
		static void Run(Action<Form> job, params string[] args)
		{
			ExceptionDispatchInfo error = null;
			// Cleared so only exceptions from this run are counted.
			errors.Clear();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += delegate
			{
				// Only a visible MainForm counts, because the form exists before it is shown.
				Form form = Application.OpenForms.OfType<MainForm>().FirstOrDefault(f => f.Visible);
				if (form == null) return;
				// Stopped before job runs so the next tick can't start job a second time.
				timer.Stop();
				// Caught here because an exception thrown from a tick would go to ThreadException;
				// it is rethrown after Main returns, keeping its stack trace.
				try { job(form); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
				// Closing the main form ends Main's loop, even when job failed.
				form.Close();
			};
			timer.Start();
			// Main returns only when its message loop ends.
			try { MainForm.Main(args); } finally { timer.Dispose(); }
			if (error != null) error.Throw();
			Assert.Empty(errors);
		}

		/// <summary>Runs open; answer gets the first modal window it shows, and closes it.</summary>
		static void Modal(Action open, Action<Form> answer)
		{
			ExceptionDispatchInfo error = null;
			// Forms already open are excluded, so only a window that open shows is answered.
			List<Form> before = Application.OpenForms.Cast<Form>().ToList();
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += delegate
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && !before.Contains(f));
				if (form == null) return;
				timer.Stop();
				// On success the window stays open unless answer closes it; on failure it is
				// closed here so the modal call returns.
				try { answer(form); } catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); form.Close(); }
			};
			timer.Start();
			// open blocks in the modal loop, where this timer keeps ticking.
			try { open(); } finally { timer.Dispose(); }
			if (error != null) error.Throw();
		}

		static MenuItem Item(Form form, string text)
		{
			Func<Menu, IEnumerable<MenuItem>> all = null;
			// Declared null first so the lambda can call itself; it flattens the whole menu tree,
			// parents before children.
			all = m => m.MenuItems.Cast<MenuItem>().SelectMany(i => new[] { i }.Concat(all(i)));
			// Mnemonic ampersands are removed, so "&Reverse Order" matches "Reverse Order"; Single
			// fails on no match or on duplicate texts.
			return all(form.Menu).Single(i => i.Text.Replace("&", "") == text);
		}

		static void Menu(Form form, string text) { Item(form, text).PerformClick(); }

		static bool Checked(Form form, string text) { return Item(form, text).Checked; }

		/// <summary>The list's rows: dividers, and bookmarks by name.</summary>
		string[] Rows(Form form)
		{
			// Items are strings for divider rows and boxed long ids for bookmarks, whose names are
			// loaded from the database.
			return Find<UriList>(form, "uriList").Items.Cast<object>().Select(o => o as string ?? DocPeerBase.Load(Data.Connection, (long)o).Name).ToArray();
		}

		static void Until(Func<bool> done)
		{
			Stopwatch waited = Stopwatch.StartNew();
			// The waiting thread is the UI thread, so it pumps messages with DoEvents or nothing
			// could change; it gives up after 10 s.
			while (!done() && waited.ElapsedMilliseconds < 10000) { Application.DoEvents(); Thread.Sleep(20); }
			// Checks once more so a timeout fails the test.
			Assert.True(done());
		}

		/// <summary>Brings the options page of panel to the front.</summary>
		static Control Page(Control panel)
		{
			((TabControl)panel.Parent.Parent).SelectedTab = (TabPage)panel.Parent;
			return panel;
		}

		static void Select(UriList list, int row)
		{
			// Clearing first leaves row as the only selected one.
			list.ClearSelected();
			list.SetSelected(row, true);
		}

		[Fact]
		public void StartsOnEmptyAndExistingProfileShowingRatedBookmarksAndImportsItsArgument()
		{
			Run(form =>
			{
				Assert.Equal("Peer>Mark", form.Text);
				Assert.Empty(Rows(form));
			});
			// The first run on an empty profile creates the database file.
			Assert.True(File.Exists(Path.Combine(profile, "mivelin.db")));
			Bookmark("Rated", "http://rated/", 3);
			Bookmark("Unrated", "http://unrated/", 0);
			string file = TestEnv.TempFile("friend.pmark");
			File.WriteAllText(file, "<export><docs><doc name='From a friend' uri='http://friend/' rank='2'/></docs></export>");
			// The unrated bookmark stays hidden; the file argument's bookmark is imported and
			// listed.
			Run(form => Assert.Equal(new[] { "From a friend", "Rated" }, Rows(form)), file);
			// Truncated XML: the import fails with one message, and "Half" is not added even
			// though its doc element was complete.
			File.WriteAllText(file, "<export><docs><doc name='Half' uri='http://half/' rank='2'/></docs><package");
			Assert.Equal(new[] { "Import Failed" }, Answering(() => Run(form => Assert.Equal(new[] { "From a friend", "Rated" }, Rows(form)), file)));
		}

		[Fact]
		public void WordSearchFiltersAndRanksWithDividers()
		{
			Bookmark("Red apple", "http://a/", 1);
			Bookmark("Green apple", "http://b/", 1);
			Bookmark("Red car", "http://c/", 1);
			Run(form =>
			{
				TextBox search = Find<TextBox>(form, "searchText");
				// The list is refreshed after the text changes, so the rows are polled with Until.
				search.Text = "red apple";
				string[] all = { "Bookmarks matching all search terms...", "Red apple", "Bookmarks matching 1 search term...", "Green apple", "Red car" };
				Until(() => Rows(form).SequenceEqual(all));
				search.Text = "apple boat";
				string[] some = { "No bookmarks match all search terms", "Bookmarks matching 1 search term...", "Green apple", "Red apple" };
				Until(() => Rows(form).SequenceEqual(some));
				search.Text = "pear";
				// When no bookmark matches any term, only one divider row is shown.
				Until(() => Rows(form).SequenceEqual(new[] { "No bookmarks match the search terms" }));
			});
		}

		[Fact]
		public void TagPackageAndSortModesFilterAndOrderTheList()
		{
			// After name and uri the arguments are rank, timesUsed, daysAgo and tag.
			Bookmark("Alpha", "http://c/", 2, 20, 1, "work");
			Doc beta = Bookmark("Beta", "http://a/", 1, 100, 3);
			Bookmark("Gamma", "http://b/", 3, 10, 2, "work");
			Pack("Reading", beta);
			Run(form =>
			{
				Find<ComboBox>(form, "filterTagComboBox").Text = "work";
				// The tag filter shows at once, headed by its divider row.
				Assert.Equal(new[] { "'work' Bookmarks", "Alpha", "Gamma" }, Rows(form));
				Find<ComboBox>(form, "filterTagComboBox").Text = "";
				PackageListView packages = Find<PackageListView>(form, "packageListView");
				packages.Items[0].Selected = true;
				Until(() => Rows(form).SequenceEqual(new[] { "Bookmarks contained in package 'Reading'", "Beta" }));
				packages.Items[0].Selected = false;
				// Three rows and no divider once the package is no longer selected.
				Until(() => Rows(form).Length == 3);

				// Worked orders: by address, a, b, c gives Beta Gamma Alpha; by rating, 3, 2, 1
				// gives Gamma Alpha Beta; by history, 1, 2, 3 days ago gives Alpha Gamma Beta; by
				// frequency, 100, 20, 10 uses gives Beta Alpha Gamma.
				foreach (var sort in new[] { Tuple.Create("Name", "Alpha Beta Gamma"), Tuple.Create("Address", "Beta Gamma Alpha"),
					Tuple.Create("Rating", "Gamma Alpha Beta"), Tuple.Create("History", "Alpha Gamma Beta"), Tuple.Create("Frequency", "Beta Alpha Gamma") })
				{
					Menu(form, "Sort by " + sort.Item1);
					Assert.Equal(sort.Item2, string.Join(" ", Rows(form)));
					Menu(form, "Reverse Order");
					Assert.Equal(sort.Item2.Split(' ').Reverse(), Rows(form));
					// The second Reverse Order restores the normal order before the next sort
					// mode.
					Menu(form, "Reverse Order");
				}
			});
		}

		[Fact]
		public void DisplayModesShowRowsOfTheirOwnHeightAtOnce()
		{
			Bookmark("Alpha", "http://a/", 1);
			Run(form =>
			{
				UriList list = Find<UriList>(form, "uriList");
				// Row heights in each mode are 40, 20 and 40; they are read right after each
				// switch, with no waiting.
				Assert.Equal(new[] { 40, 20, 40 }, new[] { "Detail", "Plain", "Banner" }.Select(mode => { Menu(form, mode); return list.GetItemRectangle(0).Height; }));
			});
		}

		[Fact]
		public void EditsInListAndPanelAreSavedAndOtherWindowsTold()
		{
			Doc doc = Bookmark("Old name", "http://a/", 2), zulu = Bookmark("Zulu", "http://z/", 2);
			// A second PeerWindow listens for what the program sends, and must get
			// "database-change:none" after every save.
			using (PeerWindow other = new PeerWindow())
				Run(form =>
				{
					UriList list = Find<UriList>(form, "uriList");
					// The first row's name, then in Detail its note, edited while every row is drawn again.
					foreach (string mode in new[] { "Plain", "Detail" })
					{
						Menu(form, mode);
						Rectangle row = list.GetItemRectangle(0);
						// Plain clicks 100 px in and 5 px down from the row's corner; Detail
						// clicks 20 px from its right edge and 10 px down.
						Click(list, mode == "Plain" ? row.Location + new Size(100, 5) : new Point(row.Right - 20, row.Y + 10), MouseButtons.Right);
						list.ContextMenu.MenuItems[0].PerformClick();
						list.Invalidate();
						list.Update();
						// Exactly one visible editor must be open.
						TextBox editor = list.Controls.OfType<TextBox>().Single(c => c.Visible);
						editor.Text = "New " + mode;
						// Enter is delivered by calling the editor's protected OnKeyPress through
						// On.
						On(editor, "OnKeyPress", new KeyPressEventArgs('\r'));
						Assert.Equal("database-change:none", other.ReadLine());
					}
					Doc edited = DocPeerBase.Load(Data.Connection, doc.Id), unchanged = DocPeerBase.Load(Data.Connection, zulu.Id);
					// The second bookmark's name and empty note stay untouched.
					Assert.Equal(new[] { "New Plain", "New Detail", "Zulu", "" }, new[] { edited.Name, edited.Note, unchanged.Name, unchanged.Note });
					Select(list, 0);
					// Typing in the panel's notes box saves without any further step.
					Type(Find<TextBox>(Find<BookmarkPanel>(form, "bookmarkPanel"), "notesText"), "A note");
					Assert.Equal("A note", DocPeerBase.Load(Data.Connection, doc.Id).Note);
					Assert.Equal("database-change:none", other.ReadLine());
				});
		}

		[Fact]
		public void PackagesAreMadeRenamedNotedFilledAndDeleted()
		{
			Doc doc = Bookmark("Sights", "http://a/", 2);
			Run(form =>
			{
				PackageListView packages = Find<PackageListView>(form, "packageListView");
				Menu(form, "New Package");
				// A new package shows its bookmark count in brackets.
				Assert.Equal("New Package (0)", packages.Items[0].Text);
				// A label cleared and left with Enter, as Mono's edit box hands it on: the name stays.
				packages.Items[0].BeginEdit();
				// Reaches Mono's private ListView fields to get the text box used for label
				// editing.
				object items = typeof(ListView).GetField("item_control", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(packages);
				TextBox label = (TextBox)items.GetType().GetField("edit_text_box", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(items);
				// A newline-only label committed with Enter must leave the name as it was.
				label.Text = "\n";
				On(label, "OnKeyDown", new KeyEventArgs(Keys.Enter));
				Assert.Equal("New Package (0)", packages.Items[0].Text);
				Assert.NotNull(PackagePeer.LoadByName(Data.Connection, "New Package"));
				// Calling OnAfterLabelEdit directly renames the package in the database.
				On(packages, "OnAfterLabelEdit", new LabelEditEventArgs(0, "Trips"));
				Package package = PackagePeer.LoadByName(Data.Connection, "Trips");
				packages.Items[0].Selected = true;
				Type(Find<TextBox>(Find<PackagePanel>(form, "packagePanel"), "notesText"), "For the summer");
				Assert.Equal("For the summer", PackagePeerBase.Load(Data.Connection, package.Id).Notes);

				Rectangle item = packages.GetItemRect(0);
				// DragEventArgs takes screen coordinates, so the centre of item 0 is converted.
				Point screen = packages.PointToScreen(new Point(item.X + item.Width / 2, item.Y + item.Height / 2));
				// The dropped data is the text "Doc.IdList=" followed by the bookmark's id.
				DataObject ids = new DataObject(DataFormats.StringFormat, "Doc.IdList=" + doc.Id);
				Assert.Equal(new[] { "Bookmarks Added" }, Answering(() => On(packages, "OnDragDrop", new DragEventArgs(ids, 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move))));
				// The count becomes 1, and the list shows the package's contents because the
				// package is still selected.
				Assert.Equal("Trips (1)", packages.Items[0].Text);
				Assert.Equal(new[] { "Bookmarks contained in package 'Trips'", "Sights" }, Rows(form));

				packages.Items[0].Selected = true;
				Menu(form, "Delete Package");
				Assert.Empty(packages.Items);
				// Deleting removes the package from the view and from the database.
				Assert.Null(PackagePeerBase.Load(Data.Connection, package.Id));
			});
		}

		[Fact]
		public void ClearHistoryRemovesUnratedBookmarks()
		{
			Bookmark("Rated", "http://a/", 2);
			Bookmark("Visited", "http://b/", 0);
			Run(form =>
			{
				Menu(form, "Sort by History");
				// Sorted here because only membership matters: the unrated bookmark shows in
				// History.
				Assert.Equal(new[] { "Rated", "Visited" }, Rows(form).OrderBy(r => r));
				Menu(form, "Clear History");
				Assert.Equal(new[] { "Rated" }, Rows(form));
				// The database also keeps only the rated bookmark.
				Assert.Single(DocPeerBase.List(Data.Connection, ""));
			});
		}

		[Fact]
		public void MailboxSwitchesModesReloadsAndImports()
		{
			Pack("Reading", Bookmark("Rated", "http://a/", 2, 1, 2, "work"));
			Bookmark("Visited", "http://b/", 0);
			string file = TestEnv.TempFile("mail.pmark");
			File.WriteAllText(file, "<export><docs><doc name='Imported' uri='http://imported/' rank='1'/></docs></export>");
			Run(form =>
			{
				// The mailbox is named by the window handle's text and carries messages to that
				// running window.
				using (ProcessMailBox box = new ProcessMailBox(form.Handle.ToString(), 1024))
				{
					// A launch clears the tag filter and the package selection on the window's thread.
					UriList list = Find<UriList>(form, "uriList");
					PackageListView packages = Find<PackageListView>(form, "packageListView");
					bool offThread = false;
					// These handlers set offThread if a selection change fires on a thread other
					// than the window's.
					list.SelectedIndexChanged += delegate { offThread |= list.InvokeRequired; };
					packages.SelectedIndexChanged += delegate { offThread |= packages.InvokeRequired; };
					Find<ComboBox>(form, "filterTagComboBox").Text = "work";
					Select(list, 1);
					box.SetContent("launch:history", TimeSpan.FromSeconds(5));
					// History shows the unrated bookmark; Visited (today) comes before Rated (two
					// days ago).
					Until(() => Checked(form, "Sort by History") && Rows(form).SequenceEqual(new[] { "Visited", "Rated" }));
					packages.Items[0].Selected = true;
					box.SetContent("launch:frequency", TimeSpan.FromSeconds(5));
					Until(() => Checked(form, "Sort by Frequency") && Rows(form).SequenceEqual(new[] { "Rated" }));
					Assert.False(offThread);
					// Added through the other Model, it only appears after the database-change
					// message.
					Bookmark("Added elsewhere", "http://c/", 5);
					box.SetContent("database-change:none", TimeSpan.FromSeconds(5));
					Until(() => Rows(form).Length == 2);
				}
				// The watcher shows its message on its own thread: it is answered before the window closes.
				MainForm.Main(new[] { file });
				bool shown = false;
				Until(() =>
				{
					// Copied to an array before searching, since the message window belongs to
					// another thread.
					Form message = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Text == "Bookmark Import" && f.Visible);
					if (message != null) { shown = true; message.Close(); }
					// Done only once the message was seen, closed and gone, and the imported
					// bookmark is listed.
					return shown && message == null && Rows(form).Contains("Imported");
				});
			});
		}

		[Fact]
		public void ClickedLinkGoesToOpenBrowserFrameElseBrowserOpens()
		{
			string page = TestEnv.TempFile("page.html");
			File.WriteAllText(page, "<html><head><title>A page</title></head><body>Hello</body></html>");
			string other = Path.Combine(Path.GetDirectoryName(page), "other.html");
			File.WriteAllText(other, "<html><head><title>Another page</title></head><body>Hi</body></html>");
			Bookmark("Page", new Uri(page).AbsoluteUri, 2);
			Bookmark("Second", new Uri(other).AbsoluteUri, 2);
			Run(form =>
			{
				UriList list = Find<UriList>(form, "uriList");
				// A double-click on the first row opens its page.
				Click(list, list.GetItemRectangle(0).Location + new Size(100, 5), MouseButtons.Left, 2);
				// Lists the top-level windows and picks the first visible one of class IEFrame.
				Func<EnumWindowsItem> frame = () => { EnumWindows w = new EnumWindows(); w.GetWindows(); return w.Items.Cast<EnumWindowsItem>().FirstOrDefault(i => i.ClassName == "IEFrame" && i.Visible); };
				Until(() => frame() != null && frame().Text == "A page");
				IntPtr browser = frame().Handle;
				// The frame's toolbar takes the navigate message: the same window goes to the next link
				Click(list, list.GetItemRectangle(1).Location + new Size(100, 5), MouseButtons.Left, 2);
				// The handle saved earlier now shows the second page's title, so no new window was
				// opened.
				Until(() => new EnumWindowsItem(browser).Text == "Another page");
				// The browser window is closed through OpenForms using its title.
				Application.OpenForms.Cast<Form>().Single(f => f.Text == "Another page").Close();
			});
		}

		[Fact]
		public void CheckLinksUpdatesTheSelectedBookmarks()
		{
			// Listens on a free local port and serves a single request from the task below.
			HttpListener server = new HttpListener();
			string url = "http://127.0.0.1:" + SmtpTests.FreePort() + "/";
			server.Prefixes.Add(url);
			server.Start();
			Task.Run(() =>
			{
				HttpListenerContext c = server.GetContext();
				byte[] body = System.Text.Encoding.UTF8.GetBytes("<html><head><title>Checked</title><meta name='description' content='A page about checks'></head><body>words words</body></html>");
				c.Response.ContentType = "text/html";
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			});
			Doc doc = Bookmark("To check", url, 2);
			Run(form =>
			{
				Select(Find<UriList>(form, "uriList"), 0);
				// Check Links finishes before the menu click returns, since the results are read
				// right away.
				Menu(form, "Check Links");
				Assert.Equal("A page about checks", DocPeerBase.Load(Data.Connection, doc.Id).Description);
				Assert.Equal("A page about checks", Find<TextBox>(form, "descriptionText").Text);
				// The page as its pane shows it: 200 wide and as high as the pane (120, up to 960 wide) is to its width
				Image banner = DocPeerBase.LoadImage(Data.Connection, doc.Id);
				Assert.Equal(200, banner.Width);
				// Worked bounds: 200 × 120 / 960 = 25 for the widest pane; 40 matches a pane 600
				// wide (200 × 120 / 600).
				Assert.InRange(banner.Height, 25, 40);
			});
			// Stopped only after Run returns.
			server.Stop();
		}

		[Fact]
		public void PackagesGoByEmailThroughOwnServerAndVendorServer()
		{
			Pack("Reading", Bookmark("A book", "http://book/", 4));
			// These settings go into the profile's database, where the program's own send dialog
			// reads them; the first send uses the local server directly.
			EmailServer settings = new EmailServer(Data) { SenderName = "Sam", SenderEmail = "sam@example.org", UsePeerEmailServer = false, ServerHost = "127.0.0.1" };
			int vendorPort = SmtpTests.FreePort();
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			using (SmtpTests.Aiosmtpd smtp = new SmtpTests.Aiosmtpd())
			using (Process vendor = Process.Start(new ProcessStartInfo("mono", Path.Combine(TestEnv.OutputDir, "..", "stubs", "MailServer", "bin", "MailServer.exe") + " " + vendorPort + " 127.0.0.1:" + smtp.Port) { UseShellExecute = false, RedirectStandardOutput = true }))
			try
			{
				settings.ServerPort = smtp.Port;
				// ReadLine blocks until the relay process prints its first line, so it is ready
				// before any mail is sent.
				Assert.StartsWith("MailServer listening", vendor.StandardOutput.ReadLine());
				Run(form =>
				{
					Find<PackageListView>(form, "packageListView").Items[0].Selected = true;
					Modal(() => Menu(form, "Send Packages by Email..."), f =>
					{
						// The preview opens as a modal window from inside the send dialog's modal
						// loop, so Modal is nested.
						Modal(() => Find<Button>(f, "previewButton").PerformClick(), preview => { Assert.Equal("Email Preview", preview.Text); preview.Close(); });
						Find<TextBox>(f, "nameText").Text = "Ann";
						Find<TextBox>(f, "emailText").Text = "ann@example.org";
						Find<TextBox>(f, "messageText").Text = "Have a look";
						// Answering deals with any message the send shows.
						Answering(() => Find<Button>(f, "sendButton").PerformClick());
						Assert.Equal(DialogResult.OK, f.DialogResult);
					});
					// Headers are separated by bare "\n" in the stored mail.
					Assert.Contains("To: Ann<ann@example.org>\nSubject: Reading\n", smtp.Mails(1)[0]);

					// Switches to the vendor server through the relay process; the dialog reads
					// the settings again when it opens.
					settings.UsePeerEmailServer = true;
					settings.ProxyAddress = "127.0.0.1";
					settings.ProxyPortNumber = vendorPort;
					Modal(() => Menu(form, "Send Packages by Email..."), f =>
					{
						Assert.Equal("Have a look", Find<TextBox>(f, "messageText").Text);
						// The last-recipients entry reads "package: names, date".
						Assert.Equal("Reading: Ann, " + DateTime.Now.ToShortDateString(), Find<ListBox>(f, "lastRecipientsListBox").Items[0]);
						CheckedListBox contacts = Find<CheckedListBox>(f, "contactsListBox");
						Assert.Equal(new object[] { "Ann <ann@example.org>" }, contacts.Items.Cast<object>());
						contacts.SetItemChecked(0, true);
						// Index 1 picks the style stored as CAPTIONS in the delivery list checked
						// below.
						Find<ComboBox>(f, "styleComboBox").SelectedIndex = 1;
						Answering(() => Find<Button>(f, "sendButton").PerformClick());
						Assert.Equal(DialogResult.OK, f.DialogResult);
					});
					// Waits for both mails, then checks that the second one went to Ann.
					Assert.Contains("ann@example.org", smtp.Mails(2)[1]);
				});
			}
			finally { vendor.Kill(); WebRequest.DefaultWebProxy = proxy; }
			// One delivery per send, sorted by style.
			Assert.Equal(new[] { "ALL", "CAPTIONS" }, DeliveryPeerBase.List(Data.Connection, "order by style").Cast<Delivery>().Select(d => d.Style));
			Assert.Equal(DateTime.Now.Date, ContactPeer.LoadByDisplayName(Data.Connection, "Ann").LastSent.Date);
		}

		[Fact]
		public void OptionsStoreHistoryDaysAndMailSettingsOnOkOnly()
		{
			Run(form =>
			{
				Modal(() => Menu(form, "Options..."), f =>
				{
					Find<HistoryOptionsPanel>(f, "historyPanel").DaysOfHistory = 3;
					ConfigureEmailPanel mail = Find<ConfigureEmailPanel>(f, "emailPanel");
					mail.SenderName = "Sam";
					mail.UsePeerEmailServer = false;
					mail.Host = "mail.example.org";
					mail.RequiresAuthentication = true;
					mail.AccountName = "sam";
					mail.AccountPassword = "secret";
					Find<Button>(f, "okButton").PerformClick();
				});
				Modal(() => Menu(form, "Options..."), f =>
				{
					ConfigureEmailPanel mail = Find<ConfigureEmailPanel>(f, "emailPanel");
					// The port comes back as the text "25", the value left in place when only the
					// host was set.
					Assert.Equal(new object[] { 3, "Sam", false, "mail.example.org", "25", true, "sam", "secret" }, new object[] { Find<HistoryOptionsPanel>(f, "historyPanel").DaysOfHistory,
						mail.SenderName, mail.UsePeerEmailServer, mail.Host, mail.Port, mail.RequiresAuthentication, mail.AccountName, mail.AccountPassword });
					mail.SenderName = "Someone else";
					// Cancel must discard the changed sender name, as the final assertion shows.
					Find<Button>(f, "cancelButton").PerformClick();
				});
			});
			Assert.Equal(3, PropertyPeer.GetInteger(Data.Connection, "history.days", 0));
			Assert.Equal("Sam", new EmailServer(Data).SenderName);
		}

		[Fact]
		public void OptionsExportAndImportBehindTheTrialAndImportFavorites()
		{
			Bookmark("Kept", "http://kept/", 3);
			string file = TestEnv.TempFile("backup.xml");
			Run(form =>
			{
				Modal(() => Menu(form, "Options..."), f =>
				{
					Control panel = Page(Find<ImportExportOptionsPanel>(f, "importExportPanel"));
					// Answering supplies file to the file dialog the button opens.
					Answering(() => Find<Button>(panel, "exportToXml").PerformClick(), file);
					Assert.Contains("http://kept/", File.ReadAllText(file));
					// Changing the address and name makes the import add a second bookmark next to
					// Kept.
					File.WriteAllText(file, File.ReadAllText(file).Replace("http://kept/", "http://restored/").Replace("Kept", "Restored"));
					Answering(() => Find<Button>(panel, "importFromXml").PerformClick(), file);
					Assert.Equal(new[] { "Kept", "Restored" }, Rows(form));

					// A first run dated 31 days back makes export show the trial message; finally
					// resets the date.
					SetFirstRun(DateTime.Now.AddDays(-31));
					try { Assert.Contains("Trial Version", Answering(() => Find<Button>(panel, "exportToXml").PerformClick())); }
					finally { SetFirstRun(null); }

					panel = Page(Find<ImportFavoritesOptionsPanel>(f, "favoritesPanel"));
					// Favorites are read from a Favorites folder under HOME.
					string favorites = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Favorites");
					Directory.CreateDirectory(Path.Combine(favorites, "Travel"));
					File.WriteAllText(Path.Combine(favorites, "News.url"), "[InternetShortcut]\r\nURL=http://news/\r\n");
					File.WriteAllText(Path.Combine(favorites, "Travel", "Maps.url"), "[InternetShortcut]\r\nURL=http://maps/\r\n");
					// No message may appear during the favorites import.
					Assert.Empty(Answering(() => Find<Button>(panel, "importButton").PerformClick()));
					Assert.Equal(new[] { "Kept", "Maps", "News", "Restored" }, Rows(form));
					// Each tag is the folder holding the shortcut: "Favorites" at the top level,
					// "Travel" for the subfolder.
					Assert.Equal(new[] { "Favorites", "Travel" }, new[] { "http://news/", "http://maps/" }.Select(u => DocPeer.LoadByUri(Data.Connection, u).Tag));
					// Closed here because Modal leaves a window open when answer succeeds.
					f.Close();
				});
			});
		}

		[Fact]
		public void RegisterAndAboutOpen()
		{
			List<string> titles = new List<string>();
			Run(form =>
			{
				foreach (string menu in new[] { "Register...", "About Peer>Mark" })
					Modal(() => Menu(form, menu), f => { titles.Add(f.Text); f.Close(); });
			});
			Assert.Equal(new[] { "Peer>Mark Registration", "About Peer>Mark" }, titles);
		}

		[Fact]
		public void SizeDisplayModeAndSortComeBackAfterRestart()
		{
			Bookmark("Low", "http://a/", 1);
			Bookmark("High", "http://b/", 5);
			Run(form =>
			{
				form.Size = new Size(700, 500);
				Menu(form, "Banner");
				Menu(form, "Sort by Rating");
				Menu(form, "Reverse Order");
			});
			// Makes the second run read config.dat again, as a restart would.
			NewProcess();
			Run(form =>
			{
				Assert.Equal(new Size(700, 500), form.Size);
				Assert.Equal(UriListDisplayItemMode.BANNER, Find<UriList>(form, "uriList").DisplayItemMode);
				Assert.True(Checked(form, "Banner") && Checked(form, "Sort by Rating") && Checked(form, "Reverse Order"));
				// Rating order reversed puts Low (1) before High (5).
				Assert.Equal(new[] { "Low", "High" }, Rows(form));
			});
		}

		[Fact]
		public void SettingsStayThroughAFailedSaveAndComeBackOnlyAsTheirOwnTypes()
		{
			Directory.CreateDirectory(profile);
			ConfigFile config = ConfigFile.GetInstance();
			config["mainform.size"] = new Size(700, 500);
			config.Save();
			config["other"] = new Button();
			// A Button can't be serialized, so this Save throws.
			Assert.Throws<SerializationException>(() => config.Save());
			NewProcess();
			// The file from the first Save still loads after the failed one.
			Assert.Equal(new Size(700, 500), ConfigFile.GetInstance()["mainform.size"]);
			using (FileStream file = File.Create(Path.Combine(profile, "config.dat")))
				new BinaryFormatter().Serialize(file, new Hashtable { { "mainform.size", new Size(700, 500) }, { "other", new ArrayList() } });
			NewProcess();
			Assert.Throws<SerializationException>(() => ConfigFile.GetInstance());
		}
	}
}
