// Stand-in for Internet Explorer's AxSHDocVw interop assembly (the WebBrowser ActiveX control for forms):
// AxWebBrowser holds the browser stand-in SHDocVw.WebBrowserClass and hands its events on as event objects.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxSHDocVw {
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object sender, DWebBrowserEvents2_DocumentCompleteEvent e);
	public delegate void DWebBrowserEvents2_NavigateErrorEventHandler(object sender, DWebBrowserEvents2_NavigateErrorEvent e);

	public class DWebBrowserEvents2_DocumentCompleteEvent {
		public object pDisp;
		public object uRL;

		public DWebBrowserEvents2_DocumentCompleteEvent(object pDisp, object uRL) {
			this.pDisp = pDisp;
			this.uRL = uRL;
		}
	}

	/// <summary>
	/// Unlike the interop assembly's class, which also carries pDisp, uRL, frame and cancel, this
	/// stub's event holds only the status code, so a handler cannot cancel the error.
	/// </summary>
	public class DWebBrowserEvents2_NavigateErrorEvent {
		public object statusCode;

		public DWebBrowserEvents2_NavigateErrorEvent(object statusCode) {
			this.statusCode = statusCode;
		}
	}

	public class AxWebBrowser : Control, ISupportInitialize {
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
		public event DWebBrowserEvents2_NavigateErrorEventHandler NavigateError;

		private SHDocVw.WebBrowserClass ocx;

		public AxWebBrowser() {
			ocx = new SHDocVw.WebBrowserClass();
			ocx.Dock = DockStyle.Fill;
			ocx.DocumentComplete += delegate (object pDisp, ref object URL) {
				if (DocumentComplete != null) DocumentComplete(this, new DWebBrowserEvents2_DocumentCompleteEvent(pDisp, URL));
			};
			ocx.NavigateError += delegate (object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel) {
				if (NavigateError != null) NavigateError(this, new DWebBrowserEvents2_NavigateErrorEvent(StatusCode));
			};
			Controls.Add(ocx);
		}

		// The control's saved state from the designer; the stand-in keeps none
		public AxHost.State OcxState { get; set; }

		public object Document { get { return ocx.Document; } }
		public SHDocVw.tagREADYSTATE ReadyState { get { return ocx.ReadyState; } }

		public void Navigate(string URL) {
			ocx.Navigate(URL);
		}

		public void Stop() {
			ocx.Stop();
		}

		public void BeginInit() {}
		public void EndInit() {}
	}
}
