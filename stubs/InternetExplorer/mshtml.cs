// Stand-in for Internet Explorer's mshtml interop assembly (the renderer's document): a loaded page as
// HTMLDocumentClass, with its title (IHTMLDocument2), its html element's source (IHTMLDocument3) and the
// UI handler of its browser (ICustomDoc).
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace mshtml {
	public interface IHTMLDocument2 {
		string title { get; }
	}

	public interface IHTMLDocument3 {
		IHTMLElement documentElement { get; }
	}

	public interface IHTMLElement {
		string outerHTML { get; }
	}

	public class HTMLDocumentClass : IHTMLDocument2, IHTMLDocument3, MsHtmHstInterop.ICustomDoc {
		private SHDocVw.WebBrowserClass browser;
		private string source;

		internal HTMLDocumentClass(SHDocVw.WebBrowserClass browser, string source) {
			this.browser = browser;
			this.source = source;
		}

		public string title {
			get {
				Match m = Regex.Match(source, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				return m.Success ? Regex.Replace(WebUtility.HtmlDecode(m.Groups[1].Value), "\\s+", " ").Trim() : "";
			}
		}

		public IHTMLElement documentElement {
			get {
				int start = source.IndexOf("<html", StringComparison.OrdinalIgnoreCase);
				return new HTMLHtmlElement(start >= 0 ? source.Substring(start) : "<html><head></head><body>" + source + "</body></html>");
			}
		}

		// The handler stays with the browser for the pages it loads later, as in IE
		public void SetUIHandler(MsHtmHstInterop.IDocHostUIHandler pUIHandler) {
			browser.uiHandler = pUIHandler;
		}

		// The text outside tags, as the browser shows it
		internal string Text {
			get {
				string text = Regex.Replace(source, "<(script|style)\\b.*?</\\1\\s*>|<!--.*?-->|<[^>]*>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
				return Regex.Replace(WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
			}
		}

		class HTMLHtmlElement : IHTMLElement {
			private string html;

			public HTMLHtmlElement(string html) {
				this.html = html;
			}

			public string outerHTML { get { return html; } }
		}
	}
}
