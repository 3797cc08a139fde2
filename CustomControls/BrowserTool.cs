/*
 * Opens a URL by starting IExplore.exe, and if that throws, drives Internet Explorer through its
 * COM object instead; a message box appears only when both attempts fail.
 */
using System;
using System.Windows.Forms;

namespace CustomControls {
	public class BrowserTool {
		public static void LaunchBrowser(string url) {
			try {
				// Quotes the URL as one argument, turning embedded quotes into %22; a null URL
				// passes null arguments.
				string arguments = url == null ? null : "\"" + url.Replace("\"", "%22") + "\"";
				System.Diagnostics.Process.Start("IExplore.exe", arguments);
			}
			catch (Exception) {
				try {
					SHDocVw.InternetExplorer ie = new SHDocVw.InternetExplorerClass();
					Object empty = new object();
					ie.Navigate(url, ref empty, ref empty, ref empty, ref empty);
					ie.Visible = true;
				}
				catch (Exception e) {
					MessageBox.Show("Unable to start Internet Explorer: " + e.Message);
				}
			}
		}
	}
}
