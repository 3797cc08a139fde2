using System;
using System.Threading;

using ThreadMessaging;

namespace Toolbar {
	public partial class ToolbarControl {
		// Runs once the host has sited the band, so Explorer is set: the mailbox is named after the
		// browser frame's handle, and the browser's events are followed from here on.
		private void ToolbarControl_Load( object sender, EventArgs e ) {
			this.myMailBoxName = this.Explorer.HWND.ToString();
			this.myMailBox = new ProcessMailBox( this.myMailBoxName, 1024 );
			Thread mailBoxMonitor = new Thread( new ThreadStart( this.WatchForMailBox ) );
			mailBoxMonitor.IsBackground = true;
			mailBoxMonitor.Start();

			this.Explorer.BeforeNavigate2 += new SHDocVw.DWebBrowserEvents2_BeforeNavigate2EventHandler( this.beforeNavigate );
			this.Explorer.DocumentComplete += new SHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler( this.documentComplete );
			this.Explorer.NavigateError += new SHDocVw.DWebBrowserEvents2_NavigateErrorEventHandler( this.Explorer_NavigateError );
			this.Explorer.TitleChange += new SHDocVw.DWebBrowserEvents2_TitleChangeEventHandler( this.titleChange );
		}
	}
}
