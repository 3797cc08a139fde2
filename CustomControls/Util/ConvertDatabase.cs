/*
 * Upgrades an existing local database in place, stepping it through numbered schema versions kept
 * in the schema.version property. Convert returns at once if the database file is absent, copies
 * it to a .bak file, then runs each step whose number is above the stored version, committing it
 * and recording the new version so a later run skips it. URI trimming runs on every call after the
 * versioned steps, then a vacuum, then the model is disposed.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;

using MiveLinDomain;

namespace Util
{
	public class ConvertDatabase
	{
		/// <summary>
		/// Trims whitespace from each document URI; if the trimmed form already exists, the
		/// untrimmed document is deleted instead, and each newly written URI joins the dictionary
		/// so a later duplicate is also deleted, e.g. with ' a' and 'a', ' a' is deleted.
		/// </summary>
		private static void RemoveUntrimmedUris(Model model) {
			// Create a dictionary of all URIs in the database to avoid duplicate key constraint violations.
			IList docList = DocPeerBase.List(model.Connection, "");
			HybridDictionary dictionary = new HybridDictionary(docList.Count);
			foreach(Doc doc in docList) {
				dictionary[doc.Uri] = null;
			}

			model.Connection.beginTransaction();
			foreach(Doc doc in docList) {
				string uri = doc.Uri.Trim();
				if(!uri.Equals(doc.Uri)) {
					if(dictionary.Contains(uri)) {
						DocPeer.Delete(model.Connection, doc);
					} else {
						doc.Uri = uri;
						DocPeerBase.Update(model.Connection, doc);
						dictionary[uri] = null;
					}
				}
			}
			model.Connection.commit();
		}
		
		/// <summary>
		/// Convert database to the current version.
		/// </summary>
		public static void Convert() {
			string databaseFile = PathTool.GetPath("mivelin.databasefile","mivelin.db");
			string schemaFile   = PathTool.GetPath("mivelin.schemafile"  ,"clientSchema.sql");

			if(!File.Exists(databaseFile))
				return;

			Model model = new Model(schemaFile,databaseFile);

			int schemaVersion = PropertyPeer.GetInteger(model.Connection,"schema.version",0);

			// backup the database before converting it
			File.Copy(databaseFile, databaseFile + ".bak", true);

			// convert date formats to ISO format (YYYY-MM-DD)
			if(schemaVersion < 1001) {
				model.Connection.beginTransaction();
				// Inserts dashes after the first four and next two characters of 17-character
				// values, giving length 19, so rows already converted fail the length test and are
				// left alone.
				model.Connection.Database.execute("update pc_Doc set lastUsed=substr(lastUsed,1,4) || '-' || substr(lastUsed,5,2) || '-' || substr(lastUsed,7,11) where length(lastUsed) = 17");
				model.Connection.Database.execute("update pc_Delivery set time=substr(time,1,4) || '-' || substr(time,5,2) || '-' || substr(time,7,11) where length(time) = 17");
				model.Connection.Database.execute("update pc_Contact set lastSent=substr(lastSent,1,4) || '-' || substr(lastSent,5,2) || '-' || substr(lastSent,7,11) where length(lastSent) = 17");
				model.Connection.commit();
				schemaVersion = 1001;
				PropertyPeer.SetInteger(model.Connection, "schema.version", schemaVersion);
			}
			
			// lowercase icon file names
			if(schemaVersion < 1002) {
				IList packageList = PackagePeerBase.List(model.Connection,"where icon is not null");
				model.Connection.beginTransaction();
				foreach(Package p in packageList) {
					// Drops any directory and extension, lowercases and appends .gif, e.g.
					// 'Icons/App.PNG' becomes 'app.gif'.
					string iconName = Path.GetFileNameWithoutExtension(p.Icon).ToLower() + ".gif";
					if(!iconName.Equals(p.Icon)) {
						p.Icon = iconName;
						PackagePeerBase.Update(model.Connection,p);
					}
				}
				model.Connection.commit();
				schemaVersion = 1002;
				PropertyPeer.SetInteger(model.Connection, "schema.version", schemaVersion);
			}

			RemoveUntrimmedUris(model);

			model.Connection.Database.execute("vacuum");
			model.Dispose();
		}
	}
}
