using System;
using System.IO;
using System.Windows.Forms;
using Util;

namespace Client
{
	/// <summary>
	/// Shows the composed mail of EmailServer.PreviewPackages in a browser pane.
	/// </summary>
	public class EmailPreview : Form
	{
		private AxSHDocVw.AxWebBrowser browser;

		public EmailPreview()
		{
			this.browser = new AxSHDocVw.AxWebBrowser();
			this.browser.Dock = DockStyle.Fill;
			this.Controls.Add(this.browser);
			this.ClientSize = new System.Drawing.Size(640, 560);
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Email Preview";
		}

		/// <summary>
		/// The page refers to its images by their paths in the temporary image folder, so it is
		/// shown from a file there.
		/// </summary>
		public void Display(string html)
		{
			string file = Path.Combine(PathTool.GetPath("emailServer.tmpimagedir", "tmpdir"), "preview.html");
			File.WriteAllText(file, html);
			this.browser.Navigate(new Uri(file).AbsoluteUri);
		}
	}
}
