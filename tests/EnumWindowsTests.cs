/*
 * Tests another "Peer>Mark" window through the Client window list and the process mailbox. Find
 * matches EnumWindows items by comparing the handle as a string, and Within polls a condition
 * every 50 ms for up to 5 s before returning its final value. The second test checks that a
 * database-change signal reaches the other window while the sending form's own list stays empty.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Client;
using MiveLinDomain;
using CustomControls;
using ThreadMessaging;
using Xunit;

namespace PeerMark.Tests
{
	public class EnumWindowsTests
	{
		[Fact]
		public void ListsWindowOfAnotherProcessThatRestoreShowsAndCloseEnds()
		{
			using (PeerWindow peer = new PeerWindow())
			{
				EnumWindowsItem item = Find(peer.Handle);
				Assert.NotNull(item);
				Assert.Equal("Peer>Mark", item.Text);
				Assert.True(item.Visible);

				using (ProcessMailBox box = new ProcessMailBox(peer.Handle, 1024))
					Assert.True(box.SetContent("hide:", TimeSpan.FromSeconds(5)));
				Assert.Equal("hide:", peer.ReadLine());
				Assert.True(Within(() => !item.Visible));
				// Restore makes the hidden window visible again, and Close then ends its process
				// within 5000 ms.
				item.Restore();
				Assert.True(Within(() => item.Visible));

				item.Close();
				Assert.True(peer.Exited(5000));
			}
		}

		[Fact]
		public void DatabaseChangeReachesOtherPeerMarkWindowButNotOwn()
		{
			using (PeerWindow other = new PeerWindow())
			using (Form own = new Form { Text = "Peer>Mark" })
			{
				Model model = TestEnv.NewModel();
				UriList list = new UriList { Model = model };
				own.Controls.Add(list);
				own.Show();
				Application.DoEvents();
				Controller controller = new Controller(model, list, new PackageListView(), new BookmarkPanel(model), new PackagePanel(), own.Handle);
				DatabaseTests.AddDoc(model.Connection, "http://new/", 1, 1, DateTime.Now);

				controller.SignalDatabaseChange();
				// The other window receives exactly the text "database-change:none".
				Assert.Equal("database-change:none", other.ReadLine());
				// Had its own window been told too, its mailbox watcher would have reloaded the list.
				for (int i = 0; i < 20; i++) { Thread.Sleep(50); Application.DoEvents(); }
				Assert.Empty(list.Items);
				controller.Dispose();
			}
		}

		private static EnumWindowsItem Find(string handle)
		{
			EnumWindows windows = new EnumWindows();
			windows.GetWindows();
			foreach (EnumWindowsItem item in windows.Items)
				if (item.Handle.ToString() == handle)
					return item;
			return null;
		}

		private static bool Within(Func<bool> condition)
		{
			Stopwatch waited = Stopwatch.StartNew();
			// The condition is evaluated once more after the loop, so a condition met on the last
			// sleep still counts.
			while (!condition() && waited.ElapsedMilliseconds < 5000)
				Thread.Sleep(50);
			return condition();
		}
	}
}
