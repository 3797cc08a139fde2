using System;
using System.Diagnostics;
using System.Threading;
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
				item.Restore();
				Assert.True(Within(() => item.Visible));

				item.Close();
				Assert.True(peer.Exited(5000));
			}
		}

		[Fact]
		public void DatabaseChangeReachesOtherPeerMarkWindowButNotOwn()
		{
			using (PeerWindow own = new PeerWindow())
			using (PeerWindow other = new PeerWindow())
			{
				// Controller.SignalDatabaseChange (005_Client/src/Controller.cs) run by the window "own".
				string myMailBoxName = own.Handle;
				EnumWindows enumWindows = new EnumWindows();
				enumWindows.GetWindows();
				foreach (EnumWindowsItem item in enumWindows.Items) {
					if (item.Text != null && item.Text.Length > 0) {
						if (item.ClassName.Equals("IEFrame") || item.Text.Equals("Peer>Mark") || item.Text.StartsWith("Peer>Mark (Free")) {
							if (!(item.Handle.ToString()).Equals(myMailBoxName)) {
								string messageHandle = item.Handle.ToString();
								ProcessMailBox messageBox = new ProcessMailBox(messageHandle, 1024);
								messageBox.SetContent("database-change:none", new TimeSpan(0, 0, 1));
								messageBox.Dispose();
							}
						}
					}
				}

				Assert.Equal("database-change:none", other.ReadLine());
				// Had "own" been sent the change, it would read it before this later message.
				using (ProcessMailBox box = new ProcessMailBox(own.Handle, 1024))
					Assert.True(box.SetContent("probe:", TimeSpan.FromSeconds(5)));
				Assert.Equal("probe:", own.ReadLine());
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
			while (!condition() && waited.ElapsedMilliseconds < 5000)
				Thread.Sleep(50);
			return condition();
		}
	}
}
