/*
 * Builds an XML export of the user's Favorites folder, walking it recursively and turning each
 * shortcut file that holds an http or https URL into a doc element. The URL is taken from an
 * "[InternetShortcut] URL=" section, or else from a "[DEFAULT] BASEURL=" section. The name comes
 * from the file name and the tag from the containing folder. An error during the walk is shown in
 * a message box, and the export and docs elements are still closed afterwards, so the output keeps
 * the docs written before the failure.
 */
using System;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using MiveLinDomain.Database;
using System.Windows.Forms;
using Util;

namespace Client
{
    public class MSExtractor
    {
        Regex internetShortcutRE;
        Regex defaultRE;

        public MSExtractor()
        {
            // Multiline lets $ match at each line end, and \s* lets the key sit on the line after
            // the section header. The captured text can end in a "\r", which ProcessFile trims
            // off.
            this.internetShortcutRE = new Regex(@"\[InternetShortcut\]\s*URL=(.*)\s*$", RegexOptions.Multiline);
            this.defaultRE = new Regex(@"\[DEFAULT\]\s*BASEURL=(.*)\s*$", RegexOptions.Multiline);
        }
        private void ProcessFile(XmlTextWriter xml, System.IO.FileInfo file)
        {
            String url = null;
            String name = file.Name;
            String content;
            using (StreamReader reader = new StreamReader(file.OpenRead()))
                content = reader.ReadToEnd();
            // Only the first match is used, and the DEFAULT pattern is tried only when there is no
            // InternetShortcut section.
            Match m = internetShortcutRE.Match(content);

            if (m.Success)
            {
                url = m.Groups[1].Value.Trim();
            }
            else
            {
                m = defaultRE.Match(content);
                if (m.Success)
                {
                    url = m.Groups[1].Value.Trim();
                }
            }
            if (url != null)
            {
                // URLs with any other scheme, such as file: or ftp:, are skipped without output.
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    if (name.ToLower().EndsWith(".url"))
                    {
                        name = name.Substring(0, name.Length - 4);
                    }
                    // Both checks compare lower-cased text and cut the original, so "Welcome to
                    // Site.url" becomes "Site".
                    if (name.ToLower().StartsWith("welcome to "))
                    {
                        name = name.Substring(11);
                    }

                    xml.WriteStartElement("doc");
					xml.WriteAttributeString("name", name);
					xml.WriteAttributeString("uri", url);
					// Every imported link gets rank 3, and its tag is the name of the folder that
					// holds the file.
					xml.WriteAttributeString("rank", "3");
					xml.WriteAttributeString("tag", file.Directory.Name);
					xml.WriteEndElement();
				}
			}
		}


		private void ProcessDirectory(XmlTextWriter xml, System.IO.DirectoryInfo root)
		{
			System.IO.FileInfo[] files = root.GetFiles();
			foreach(System.IO.FileInfo file in files)
			{
				this.ProcessFile(xml, file);
			}

			System.IO.DirectoryInfo[] children = root.GetDirectories();
			foreach(System.IO.DirectoryInfo child in children)
			{
				// Files are handled before subfolders, so docs appear depth-first with each
				// folder's own files first.
				this.ProcessDirectory(xml, child);
			}
		}
		public void Extract(TextWriter tw)
		{
			XmlTextWriter xml = new XmlTextWriter(tw);
			xml.Formatting = Formatting.Indented;
			xml.Indentation = 4;
			xml.WriteStartDocument();
			xml.WriteStartElement("export");
			xml.WriteAttributeString("export-time", DateTool.format(DateTime.Now));
			xml.WriteAttributeString("source", "MSFavorites");
			xml.WriteStartElement("docs");
			try 
			{
				string favorites = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
				// Where the platform names no favorites folder (Mono), Internet Explorer's is Favorites in the
				// user's profile folder.
				System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(favorites.Length > 0 ? favorites : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Favorites"));
				this.ProcessDirectory(xml, dir);
			}
			catch (Exception ex) 
			{
				System.Windows.Forms.MessageBox.Show(ex.Message);
			}
			xml.WriteEndElement();
			xml.WriteEndElement();
			xml.WriteEndDocument();
			xml.Close();
		}
	}
}
