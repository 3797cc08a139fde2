// The host's part of Internet Explorer for the toolbar, and no more: a frame of X class IEFrame titled as IE
// titles its windows, the browser (the stand-in SHDocVw.WebBrowserClass), the band Toolbar.ToolbarControl on
// top with Explorer set, an address box, and navigation to the URLs of the command line, one after another.
// Started from build/: mono LanneNo/MiveLin/IEHost.exe URL...
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SHDocVw;
using Toolbar;

class IEHost : Form {
	private WebBrowserClass browser = new WebBrowserClass();
	private TextBox address = new TextBox();
	private Queue urls;

	private IEHost(string[] args) {
		urls = new Queue(args);
		Text = "Microsoft Internet Explorer";
		Size = new Size(800, 600);
		browser.Dock = DockStyle.Fill;
		address.Dock = DockStyle.Top;
		ToolbarControl toolbar = new ToolbarControl();
		toolbar.Explorer = browser;
		toolbar.Dock = DockStyle.Top;
		Controls.Add(browser);
		Controls.Add(address);
		Controls.Add(toolbar);

		address.KeyDown += delegate (object sender, KeyEventArgs e) {
			if (e.KeyCode == Keys.Enter) Navigate(address.Text);
		};
		browser.TitleChange += delegate (string title) { Text = title + " - Microsoft Internet Explorer"; };
		browser.DocumentComplete += delegate (object pDisp, ref object URL) {
			address.Text = browser.LocationURL;
			BeginInvoke(new MethodInvoker(Next));
		};
		Shown += delegate { Next(); };
		// IE closes its bands with the window
		FormClosing += delegate { toolbar.CloseDW(0); };
	}

	private void Next() {
		if (urls.Count > 0) Navigate((string)urls.Dequeue());
	}

	private void Navigate(string url) {
		object none = null;
		browser.Navigate(url, ref none, ref none, ref none, ref none);
	}

	protected override void OnHandleCreated(EventArgs e) {
		base.OnHandleCreated(e);
		XWindow.SetClass(Handle, "IEFrame");
	}

	[STAThread]
	static void Main(string[] args) {
		Application.Run(new IEHost(args));
	}
}
