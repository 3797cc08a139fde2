// Stand-in for Internet Explorer's SHDocVw interop assembly (the browser host): WebBrowserClass is a plain
// browser control that loads http, https and file pages on a background thread, shows the text of the page,
// and raises its events on the control's UI thread; InternetExplorerClass opens a frame window of X class
// IEFrame holding one, with the installed toolbar (BookmarkToolbar.dll) on top when it is there.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace SHDocVw {
	public enum tagREADYSTATE {
		READYSTATE_UNINITIALIZED = 0,
		READYSTATE_LOADING = 1,
		READYSTATE_INTERACTIVE = 3,
		READYSTATE_COMPLETE = 4
	}

	public delegate void DWebBrowserEvents2_BeforeNavigate2EventHandler(object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel);
	public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);
	public delegate void DWebBrowserEvents2_NavigateErrorEventHandler(object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel);
	public delegate void DWebBrowserEvents2_TitleChangeEventHandler(string Text);

	public interface WebBrowser {
		object Document { get; }
		bool TopLevelContainer { get; }
		string LocationURL { get; }
	}

	public interface InternetExplorer {
		void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers);
		bool Visible { get; set; }
	}

	public class WebBrowserClass : Panel, WebBrowser {
		// What IE reports in NavigateError when no HTTP status came back
		const int INET_E_CANNOT_CONNECT = unchecked((int)0x800C0004);
		const int INET_E_RESOURCE_NOT_FOUND = unchecked((int)0x800C0005);
		const int INET_E_DOWNLOAD_FAILURE = unchecked((int)0x800C0008);

		public event DWebBrowserEvents2_BeforeNavigate2EventHandler BeforeNavigate2;
		public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;
		public event DWebBrowserEvents2_NavigateErrorEventHandler NavigateError;
		public event DWebBrowserEvents2_TitleChangeEventHandler TitleChange;

		private TextBox view;
		// Work for the UI thread posted before the control has a window
		private ArrayList pending = new ArrayList();
		// Counts navigations: whatever an older one still posts is dropped
		private int navigation;
		private WebRequest request;
		private volatile tagREADYSTATE readyState = tagREADYSTATE.READYSTATE_UNINITIALIZED;
		private volatile object document;
		private string locationURL = "";
		internal MsHtmHstInterop.IDocHostUIHandler uiHandler;

		public WebBrowserClass() {
			view = new TextBox();
			view.Multiline = true;
			view.ReadOnly = true;
			view.ScrollBars = ScrollBars.Vertical;
			view.BackColor = SystemColors.Window;
			view.Dock = DockStyle.Fill;
			// IE's page pane has this class; GraphicsUtil.GetImageFromBrowser looks for it
			view.HandleCreated += delegate { XWindow.SetClass(view.Handle, "Shell DocObject View"); };
			Controls.Add(view);
		}

		public object Document { get { return document; } }
		public tagREADYSTATE ReadyState { get { return readyState; } }
		public string LocationURL { get { return locationURL; } }
		// No frames here: every browser is a top-level one
		public bool TopLevelContainer { get { return true; } }
		// The frame window around the browser, as IE reports it
		public int HWND { get { return TopLevelControl.Handle.ToInt32(); } }

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers) {
			Navigate(URL);
		}

		public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers) {
			Navigate((string)URL);
		}

		public void Stop() {
			lock (pending) {
				navigation++;
				Abort();
			}
			readyState = tagREADYSTATE.READYSTATE_COMPLETE;
		}

		internal void Navigate(string url) {
			int nav;
			lock (pending) {
				nav = ++navigation;
				Abort();
			}
			readyState = tagREADYSTATE.READYSTATE_LOADING;
			if (url == "about:blank") {
				// about:blank completes at once: its document is there when Navigate returns
				document = new mshtml.HTMLDocumentClass(this, "");
				locationURL = url;
				readyState = tagREADYSTATE.READYSTATE_COMPLETE;
			}
			Post(delegate { Begin(nav, url); });
		}

		private void Abort() {
			if (request != null) request.Abort();
			request = null;
		}

		private void Begin(int nav, string url) {
			if (nav != navigation) return;
			object u = url, none = null;
			bool cancel = false;
			Raise(delegate { if (BeforeNavigate2 != null) BeforeNavigate2(this, ref u, ref none, ref none, ref none, ref none, ref cancel); });
			if (cancel) {
				readyState = tagREADYSTATE.READYSTATE_COMPLETE;
			}
			else if (url == "about:blank") {
				Finish(nav, url, "", 0);
			}
			else {
				Thread loader = new Thread(delegate () { Load(nav, url); });
				loader.IsBackground = true;
				loader.Start();
			}
		}

		private void Load(int nav, string url) {
			string html = null;
			int status = 0;
			try {
				Uri uri = new Uri(url);
				if (uri.IsFile) {
					html = File.ReadAllText(uri.LocalPath);
				}
				else {
					WebRequest req = WebRequest.Create(uri);
					lock (pending) {
						if (nav != navigation) return;
						request = req;
					}
					using (WebResponse response = req.GetResponse()) html = Read(response);
				}
			}
			catch (WebException e) {
				if (e.Status == WebExceptionStatus.RequestCanceled) return;
				HttpWebResponse response = e.Response as HttpWebResponse;
				if (response != null) {
					status = (int)response.StatusCode;
					try { html = Read(response); } catch (Exception) {}
					response.Close();
				}
				else if (e.Status == WebExceptionStatus.ConnectFailure) status = INET_E_CANNOT_CONNECT;
				else if (e.Status == WebExceptionStatus.NameResolutionFailure) status = INET_E_RESOURCE_NOT_FOUND;
				else status = INET_E_DOWNLOAD_FAILURE;
			}
			catch (IOException) {
				status = INET_E_RESOURCE_NOT_FOUND;
			}
			catch (Exception) {
				status = INET_E_DOWNLOAD_FAILURE;
			}
			Post(delegate { Finish(nav, url, html, status); });
		}

		private static string Read(WebResponse response) {
			Encoding encoding = Encoding.UTF8;
			Match m = Regex.Match(response.ContentType ?? "", "charset=\"?([^\";]+)", RegexOptions.IgnoreCase);
			if (m.Success) {
				try { encoding = Encoding.GetEncoding(m.Groups[1].Value.Trim()); } catch (ArgumentException) {}
			}
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding)) return reader.ReadToEnd();
		}

		// On the UI thread: shows the page (or, after an error nobody cancels, the server's error page or a
		// line of its own) and raises the events of a completed navigation
		private void Finish(int nav, string url, string html, int status) {
			if (nav != navigation) return;
			object u = url;
			if (status != 0) {
				object frame = "", code = status;
				bool cancel = false;
				Raise(delegate { if (NavigateError != null) NavigateError(this, ref u, ref frame, ref code, ref cancel); });
				if (cancel) {
					readyState = tagREADYSTATE.READYSTATE_COMPLETE;
					return;
				}
				if (String.IsNullOrEmpty(html)) {
					html = "<html><head><title>The page cannot be displayed</title></head><body>The page cannot be displayed: "
						+ WebUtility.HtmlEncode(url) + " (error 0x" + status.ToString("X8") + ")</body></html>";
				}
			}
			mshtml.HTMLDocumentClass doc = new mshtml.HTMLDocumentClass(this, html);
			document = doc;
			locationURL = url;
			readyState = tagREADYSTATE.READYSTATE_INTERACTIVE;
			string title = doc.title.Length > 0 ? doc.title : url;
			Raise(delegate { if (TitleChange != null) TitleChange(title); });
			if (uiHandler != null) {
				MsHtmHstInterop._DOCHOSTUIINFO info = new MsHtmHstInterop._DOCHOSTUIINFO();
				Raise(delegate { uiHandler.GetHostInfo(ref info); });
				view.ScrollBars = (info.dwFlags & (uint)MsHtmHstInterop.DOCHOSTUIFLAG.DOCHOSTUIFLAG_SCROLL_NO) != 0 ? ScrollBars.None : ScrollBars.Vertical;
				view.BorderStyle = (info.dwFlags & (uint)MsHtmHstInterop.DOCHOSTUIFLAG.DOCHOSTUIFLAG_NO3DBORDER) != 0 ? BorderStyle.None : BorderStyle.Fixed3D;
				// Mono makes the view anew for its new border, one line high: it is laid out again to fill the browser
				PerformLayout();
			}
			view.Text = doc.Text;
			readyState = tagREADYSTATE.READYSTATE_COMPLETE;
			Raise(delegate { if (DocumentComplete != null) DocumentComplete(this, ref u); });
		}

		// Runs work on the control's UI thread, once the control has a window
		private void Post(MethodInvoker work) {
			lock (pending) {
				if (!IsHandleCreated) {
					pending.Add(work);
					return;
				}
				try { BeginInvoke(work); } catch (InvalidOperationException) {}
			}
		}

		protected override void OnHandleCreated(EventArgs e) {
			base.OnHandleCreated(e);
			lock (pending) {
				foreach (MethodInvoker work in pending) BeginInvoke(work);
				pending.Clear();
			}
		}

		// An exception of a listener ends here, as it would at the COM boundary
		private static void Raise(MethodInvoker listeners) {
			try {
				listeners();
			}
			catch (Exception e) {
				Console.Error.WriteLine("WebBrowser event handler: " + e.GetType().Name + ": " + e.Message);
			}
		}
	}

	public class InternetExplorerClass : InternetExplorer {
		private Form frame;
		private WebBrowserClass browser;

		public InternetExplorerClass() {
			frame = new IEFrame();
			frame.Text = "Internet Explorer";
			frame.Size = new Size(800, 600);
			browser = new WebBrowserClass();
			browser.Dock = DockStyle.Fill;
			browser.TitleChange += delegate (string Text) { frame.Text = Text; };
			frame.Controls.Add(browser);
			// As IE shows its registered bands: the installed toolbar, BookmarkToolbar.dll beside the program
			// (found by name, since the toolbar's base library refers to this one), closed with the frame
			Type band = Type.GetType("Toolbar.ToolbarControl, BookmarkToolbar");
			if (band != null) {
				Control toolbar = (Control)Activator.CreateInstance(band);
				band.GetProperty("Explorer").SetValue(toolbar, browser);
				toolbar.Dock = DockStyle.Top;
				frame.Controls.Add(toolbar);
				frame.FormClosing += delegate { band.GetMethod("CloseDW").Invoke(toolbar, new object[] { 0u }); };
			}
		}

		public void Navigate(string URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers) {
			browser.Navigate(URL);
		}

		public bool Visible {
			get { return frame.Visible; }
			set { frame.Visible = value; }
		}

		class IEFrame : Form {
			protected override void OnHandleCreated(EventArgs e) {
				base.OnHandleCreated(e);
				XWindow.SetClass(Handle, "IEFrame");
			}
		}
	}
}
