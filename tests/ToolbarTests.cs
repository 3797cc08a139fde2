/*
 * Hosts a ToolbarControl above a WebBrowserClass in a shown Form and checks what it stores and
 * sends as pages load. Each test gets a fresh instance: the constructor points the registry
 * database setting at a new file, starts a loopback HTTP server thread with two fixed pages, and
 * reads the toolbar's private model by reflection. Dispose closes the frame, stops the server and
 * removes the setting. Visit navigates, pumps messages until DocumentComplete, then loads the
 * stored bookmark for comparison.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CustomControls;
using Microsoft.Win32;
using MiveLinDomain;
using MiveLinDomain.Database;
using SHDocVw;
using ThreadMessaging;
using Toolbar;
using Xunit;

namespace PeerMark.Tests
{
	/// <summary>
	/// The toolbar in a browser frame, as its host sites it, on pages of a local HTTP server, with
	/// its database in a new file.
	/// </summary>
	public class ToolbarTests : IDisposable
	{
		/// <summary>
		/// /a has a longer title and a description meta; the visit test expects "Apple Orchard" as
		/// the stored name and the meta text as the description.
		/// </summary>
		readonly Dictionary<string, string> pages = new Dictionary<string, string> {
			{ "/a", "<html><head><title>Welcome to the Apple Orchard</title><meta name=\"description\" content=\"Apples grown on the hill\"></head><body>Orchard apples and cider</body></html>" },
			{ "/b", "<html><head><title>Pear Garden</title></head><body>Pear trees</body></html>" } };
		readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		/// <summary>
		/// A new path per test instance, written to the registry before the toolbar is built; later
		/// tests reopen the same file to see what was committed.
		/// </summary>
		readonly string db = TestEnv.TempFile("mivelin.db");
		readonly Form frame = new Form();
		readonly WebBrowserClass browser = new WebBrowserClass();
		readonly ToolbarControl toolbar;
		readonly Model model;
		/// <summary>
		/// Set by DocumentComplete; it is cleared before each navigation and then waited for.
		/// </summary>
		bool completed;

		public ToolbarTests()
		{
			SetPath("mivelin.databasefile", db);
			server.Start();
			new Thread(Serve) { IsBackground = true }.Start();
			toolbar = new ToolbarControl { Explorer = browser, Dock = DockStyle.Top };
			browser.Dock = DockStyle.Fill;
			frame.Controls.Add(browser);
			frame.Controls.Add(toolbar);
			frame.Show();
			browser.DocumentComplete += delegate { completed = true; };
			// The toolbar's private model, used to query what it stored.
			model = Field<Model>("model");
		}

		public void Dispose()
		{
			frame.Dispose();
			server.Stop();
			SetPath("mivelin.databasefile", null);
		}

		/// <summary>
		/// Answers one request per connection until server.Stop makes AcceptTcpClient throw, which
		/// the catch ends quietly. Only the path of the request line is used, so "GET /a HTTP/1.1"
		/// gives "/a". Headers are read up to the blank line and discarded.
		/// </summary>
		void Serve()
		{
			try {
				while (true) {
					using (TcpClient client = server.AcceptTcpClient()) {
						NetworkStream stream = client.GetStream();
						StreamReader reader = new StreamReader(stream);
						string path = reader.ReadLine().Split(' ')[1];
						while (!string.IsNullOrEmpty(reader.ReadLine())) {}
						string page;
						bool found = pages.TryGetValue(path, out page);
						// Unknown paths get a 404 status with a small HTML page.
						byte[] body = Encoding.UTF8.GetBytes(page ?? "<html><head><title>Not Found</title></head></html>");
						byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.0 200 OK" : "HTTP/1.0 404 Not Found")
							+ "\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\n\r\n");
						stream.Write(head, 0, head.Length);
						stream.Write(body, 0, body.Length);
					}
				}
			}
			catch (Exception) {}
		}

		string Url(string path) { return "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + path; }

		static void SetPath(string key, string path)
		{
			using (RegistryKey k = Registry.CurrentUser.CreateSubKey("Software\\LanneNo\\MiveLin"))
				if (path == null) k.DeleteValue(key, false); else k.SetValue(key, path);
		}

		T Field<T>(string name)
		{
			return (T)typeof(ToolbarControl).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(toolbar);
		}

		/// <summary>
		/// Pumps window messages between checks, since DocumentComplete and toolbar updates arrive
		/// through the UI thread's message loop; after 10 s it returns the last check.
		/// </summary>
		static bool Until(Func<bool> condition)
		{
			Stopwatch waited = Stopwatch.StartNew();
			while (!condition() && waited.ElapsedMilliseconds < 10000) {
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return condition();
		}

		/// <summary>Browses to url; gives its bookmark once the page is complete.</summary>
		Doc Visit(string url)
		{
			completed = false;
			object none = null;
			browser.Navigate(url, ref none, ref none, ref none, ref none);
			Assert.True(Until(() => completed));
			// Null when no bookmark was stored for the URI, as for a page that failed. The URI is
			// normalized first, so /x/../a is looked up as /a.
			return DocPeer.LoadByUri(model.Connection, DocPeer.NormalizeUri(url));
		}

		void Update(Doc doc)
		{
			model.Connection.beginTransaction();
			DocPeerBase.Update(model.Connection, doc);
			model.Connection.commit();
		}

		static string[] Texts(ContextMenu menu)
		{
			return menu.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray();
		}

		[Fact]
		public void VisitRecordsPageRevisitDecaysUseCountAndFailedPageIsNotRecorded()
		{
			// Stored under the normalized /a, unrated and used once.
			Doc doc = Visit(Url("/x/../a"));
			Assert.Equal(new object[] { "Apple Orchard", Url("/a"), 0, 1.0, "Apples grown on the hill" },
				new object[] { doc.Name, doc.Uri, doc.Rank, doc.TimesUsed, doc.Description });
			Assert.Contains("orchard", DocPeerBase.LoadSearch(model.Connection, doc.Id));

			// A use count of 4 dated a week back should give 4 / 2 + 1 = 3 after the next visit.
			doc.TimesUsed = 4;
			doc.LastUsed = DateTime.Now.AddDays(-7);
			Update(doc);
			doc = Visit(Url("/a"));
			// Halved in the week since, plus this visit
			Assert.Equal(3, doc.TimesUsed, 2);
			Assert.True(DateTime.Now - doc.LastUsed < TimeSpan.FromMinutes(1));

			// A 404 page leaves no bookmark.
			Assert.Null(Visit(Url("/missing")));
		}

		[Fact]
		public void StarsTagAndNameAreStoredOnCurrentPageAndToldToOtherWindowsDeleteUnrates()
		{
			using (PeerWindow peer = new PeerWindow())
			{
				long id = Visit(Url("/a")).Id;
				// Recording the visit alone sends database-change:none to other windows.
				Assert.Equal("database-change:none", peer.ReadLine());
				// A click at x 40 on the rating control gives 3 stars.
				Ui.Click(Ui.Find<Rating>(toolbar, "rating1"), new Point(40, 8));
				Ui.Type(Ui.Find<ComboBox>(toolbar, "tagCombo"), "fruit");
				Ui.Type(Ui.Find<TextBox>(toolbar, "nameBox"), "Apples");
				Doc doc = DocPeerBase.Load(model.Connection, id);
				Assert.Equal(new object[] { 3, "fruit", "Apples" }, new object[] { doc.Rank, doc.Tag, doc.Name });
				// One notice for each of the three changes: rating, tag and name.
				for (int i = 0; i < 3; i++)
					Assert.Equal("database-change:none", peer.ReadLine());

				// The toolbar's delete button resets the rating to 0 and sends one more notice.
				Ui.On(Ui.Find<ToolBar>(toolbar, "toolBar2"), "OnButtonClick", new ToolBarButtonClickEventArgs(Field<ToolBarButton>("deleteButton")));
				Assert.Equal(0, DocPeerBase.Load(model.Connection, id).Rank);
				Assert.Equal("database-change:none", peer.ReadLine());
			}
		}

		[Fact]
		public void HistoryAndMostUsedMenusListPagesAndClickedEntryIsBrowsed()
		{
			// a is made an hour older and stays unrated, and b is rated 2.
			Doc a = Visit(Url("/a"));
			a.LastUsed = DateTime.Now.AddHours(-1);
			Update(a);
			Doc b = Visit(Url("/b"));
			b.Rank = 2;
			Update(b);
			ContextMenu history = Field<ContextMenu>("historySearchMenu"), often = Field<ContextMenu>("frequencySearchMenu");
			Ui.On(often, "OnPopup", EventArgs.Empty);
			// Only b is listed here, while history lists both, newest first; each menu ends with
			// More....
			Assert.Equal(new[] { "Pear Garden", "More..." }, Texts(often));
			Ui.On(history, "OnPopup", EventArgs.Empty);
			Assert.Equal(new[] { "Pear Garden", "Apple Orchard", "More..." }, Texts(history));

			completed = false;
			// Index 1 is the older page, /a.
			history.MenuItems[1].PerformClick();
			Assert.True(Until(() => completed));
			Assert.Equal(Url("/a"), browser.LocationURL);
		}

		[Fact]
		public void LaunchAndMoreSendTheModeToTheRunningPeerMarkWindow()
		{
			using (PeerWindow peer = new PeerWindow())
			{
				Field<MenuItem>("launchMenuItem").PerformClick();
				Assert.Equal("launch:search", peer.ReadLine());
				ContextMenu often = Field<ContextMenu>("frequencySearchMenu");
				Ui.On(often, "OnPopup", EventArgs.Empty);
				// The last item is More..., which sends the frequency mode.
				often.MenuItems[often.MenuItems.Count - 1].PerformClick();
				Assert.Equal("launch:frequency", peer.ReadLine());
			}
		}

		[Fact]
		public void ClearingAndClosingWithNoHistoryDaysRemoveUnratedBookmarks()
		{
			Connection c = model.Connection;
			DatabaseTests.AddDoc(c, "http://rated/", 2, 1, DateTime.Now);
			DatabaseTests.AddDoc(c, "http://unrated/", 0, 1, DateTime.Now);
			// Clear History opens one titled window, answered by Ui.Answering; afterwards only the
			// rated bookmark remains.
			Assert.Equal(new[] { "Clear History" }, Ui.Answering(Field<MenuItem>("clearHistoryMenuItem").PerformClick));
			Assert.Single(DocPeerBase.List(c, ""));

			DatabaseTests.AddDoc(c, "http://unrated/", 0, 1, DateTime.Now);
			// With zero history days, closing the toolbar removes unrated bookmarks; a new Model
			// on the same file shows the change was written.
			PropertyPeer.SetInteger(c, "history.days", 0);
			toolbar.CloseDW(0);
			using (Model m = new Model(TestEnv.Schema, db))
				Assert.Equal("http://rated/", DocPeerBase.List(m.Connection, "").Cast<Doc>().Single().Uri);
		}

		[Fact]
		public void ToolbarWhoseDatabaseCannotBeOpenedClosesWithItsWindow()
		{
			// The folder in this path does not exist, so the database cannot be opened.
			SetPath("mivelin.databasefile", Path.Combine(db + ".missing", "mivelin.db"));
			using (Form other = new Form())
			{
				WebBrowserClass page = new WebBrowserClass();
				ToolbarControl closing = new ToolbarControl { Explorer = page };
				other.Controls.Add(page);
				other.Controls.Add(closing);
				other.Show();
				closing.CloseDW(0);
				Assert.True(closing.IsDisposed);
			}
		}

		[Fact]
		public void FailedDescriptionUpdateLeavesNoTransactionOpenSoLaterStarsAreStored()
		{
			// Makes every bookmark update throw while the page is recorded; the handler is removed
			// again before the stars are clicked.
			UpdatingEventHandler refuse = delegate { throw new Exception("refused"); };
			DocPeerBase.Updating += refuse;
			Doc doc;
			try { doc = Visit(Url("/a")); } finally { DocPeerBase.Updating -= refuse; }
			Ui.Click(Ui.Find<Rating>(toolbar, "rating1"), new Point(40, 8));
			// A separate Model on the file sees rank 3, so the stars were committed despite the
			// earlier failure.
			using (Model m = new Model(TestEnv.Schema, db))
				Assert.Equal(3, DocPeerBase.Load(m.Connection, doc.Id).Rank);
		}

		[Fact]
		public void MailBoxMessagesNavigateRefreshAndSwitchDatabase()
		{
			// The mailbox is named by the frame's handle, which the toolbar's messages arrive
			// through.
			using (ProcessMailBox box = new ProcessMailBox(frame.Handle.ToString(), 1024))
			{
				completed = false;
				Assert.True(box.SetContent("navigate:" + Url("/b"), TimeSpan.FromSeconds(5)));
				Assert.True(Until(() => completed));
				Doc b = DocPeer.LoadByUri(model.Connection, Url("/b"));
				b.Rank = 4;
				Update(b);
				Rating stars = Ui.Find<Rating>(toolbar, "rating1");
				Assert.True(box.SetContent("database-change:none", TimeSpan.FromSeconds(5)));
				// database-change makes the stars show the rank stored in the database.
				Assert.True(Until(() => stars.Points == 4));

				// A new registry setting plus switch-database moves the toolbar to another file.
				SetPath("mivelin.databasefile", TestEnv.TempFile("other.db"));
				Assert.True(box.SetContent("switch-database:none", TimeSpan.FromSeconds(5)));
				// The page is recorded anew, unrated, in the other database
				Assert.True(Until(() => stars.Points == 0));
				Assert.Equal(0, DocPeer.LoadByUri(model.Connection, Url("/b")).Rank);
			}
		}

		[Fact]
		public void HelpRegisterAndAboutOpen()
		{
			// Mono's help viewer is the program this names, here one that records the file it is given and its pages
			string viewer = TestEnv.TempFile("viewer"), seen = viewer + ".seen";
			// Writes to a .new file and renames it, so the existence check below never sees a
			// half-written file.
			File.WriteAllText(viewer, "#!/bin/sh\n{ echo \"$1\"; chmls -n -p list \"$1\"; } > " + seen + ".new; mv " + seen + ".new " + seen + "\n");
			Process.Start("chmod", "+x " + viewer).WaitForExit();
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
			// Help produces no modal window, so only the two dialog titles are seen.
			Assert.Equal(new[] { "Peer>Mark Registration", "About Peer>Mark" }, Ui.Answering(() => {
				Field<MenuItem>("helpMenuItem").PerformClick();
				Field<MenuItem>("registerMenuItem").PerformClick();
				Field<MenuItem>("aboutMenuItem").PerformClick();
			}));
			Assert.True(Until(() => File.Exists(seen)));
			string[] lines = File.ReadAllLines(seen);
			// The help file path is relative to the working directory that TestEnv sets.
			Assert.Equal(Path.Combine("LanneNo", "MiveLin", "help_mark.chm"), lines[0]);
			Assert.Subset(new HashSet<string>(lines), new HashSet<string> { "/EditingBookmarks.html", "/CreatingPackages.html", "/EmailConfiguration.html" });
		}

		[Fact]
		public void InstallerRollsBackWhereMonoHasNoComRegistration()
		{
			// Runs installutil on the registration assembly; the expected output shows rollback
			// right after OnBeforeInstall.
			ProcessStartInfo start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe LanneNo/MiveLin/RegisterToolbar.dll")
				{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process installutil = Process.Start(start))
			{
				string output = installutil.StandardOutput.ReadToEnd(), errors = installutil.StandardError.ReadToEnd();
				Assert.True(installutil.WaitForExit(30000));
				Assert.Contains("OnBeforeInstall\nM: OnBeforeRollback\nM: OnAfterRollback\n", output);
				Assert.Contains("Can not create installer of type RegisterToolbar.Installer", errors);
			}
		}
	}
}
