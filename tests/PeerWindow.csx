// A "Peer>Mark" window of another process for the mailbox and window tests, run by the mono C#
// shell: csharp -r:System.Drawing -r:System.Windows.Forms -r:ThreadMessaging.dll -s PeerWindow.csx
// It prints its form's handle, then each message put into the mailbox named after that handle,
// read as Controller.WatchForMailBox reads its own; "hide:" also hides the form. It ends when the
// form closes.
using System;
using System.Threading;
using System.Windows.Forms;
using ThreadMessaging;

class PeerWindow : Form {
	private ProcessMailBox box;

	public PeerWindow() {
		Text = "Peer>Mark";
		Shown += new EventHandler(PeerWindow_Shown);
	}

	private void PeerWindow_Shown(object sender, EventArgs e) {
		box = new ProcessMailBox(Handle.ToString(), 1024);
		Console.WriteLine(Handle.ToString());
		Thread watcher = new Thread(new ThreadStart(WatchForMailBox));
		watcher.IsBackground = true;
		watcher.Start();
	}

	private void WatchForMailBox() {
		while (true) {
			string content = (string)box.Content;
			Console.WriteLine(content);
			if (content == "hide:")
				BeginInvoke(new MethodInvoker(Hide));
		}
	}
}

Application.Run(new PeerWindow());
