using System;
using System.IO;
using System.Text;

using System.Xml;

using System.Collections;
using System.Collections.Specialized;


using System.Data.Common;

using MiveLinDomain;

using MiveLinDomain.Database;

namespace Util
{
	/// <summary>
	/// Reads one exported XML file into the database and maps the ids in the file to ids in the
	/// database, so associations and deliveries can point at the rows that were actually stored.
	/// </summary>
	public class Importer
	{
		private Model model;

		/// <summary>
		/// Each table maps an id from the file to a database id. Only entries that were stored or
		/// found are mapped, so later lookups skip anything that failed.
		/// </summary>
		private HybridDictionary docTable,
		 packageTable,
		 contactTable,
		 docLists;

		public Importer(Model model)
		{
			this.model = model;

			this.docTable = new HybridDictionary();
			this.packageTable = new HybridDictionary();
			this.contactTable = new HybridDictionary();

			this.docLists = new HybridDictionary();
		}

		/// <summary>
		/// A missing attribute gives 0, which callers treat as "no id" and never map. Text that is
		/// not a number throws, and the caller does not catch it.
		/// </summary>
		private long asLong(string s)
		{
			if(s == null) return 0;
			return Convert.ToInt64(s);
		}

		private int asInt(string s)
		{
			if(s == null) return 0;
			return Convert.ToInt32(s);
		}

		private double asDouble(string s)
		{
			if(s == null) return 0.0;
			return Convert.ToDouble(s);
		}

		private string asString(string s)
		{
			if(s == null) return "";
			return s;
		}

		private System.Drawing.Image asImage(string s)
		{
			if(s == null) return null;
			return ConvertTool.to_Image(s);
		}

		/// <summary>
		/// A missing time falls back to the epoch, so an entry without a date still gets a fixed
		/// value.
		/// </summary>
		private DateTime asDateTime(string s)
		{
			if(s == null) return ConvertTool.to_DateTime("1970-01-01T00:00:00");
			return ConvertTool.to_DateTime(s);
		}

		/// <summary>
		/// Collects all text up to the matching end tag and consumes that tag too. A self-closing
		/// element gives an empty string and the reader does not move.
		/// </summary>
		private string ReadTextValue(XmlReader rdr, string endtag)
		{
			StringBuilder sb = new StringBuilder();
			if(!rdr.IsEmptyElement)
			{
				bool fIsDone = false;
				// The done flag is checked before Read, so the reader stops on the end tag and the
				// caller's loop sees the node after it.
				while(!fIsDone && rdr.Read())
				{
					switch(rdr.NodeType)
					{
						case XmlNodeType.SignificantWhitespace:
						case XmlNodeType.Text:
						case XmlNodeType.CDATA:
						case XmlNodeType.Whitespace:
							sb.Append(rdr.Value);
							break;
						case XmlNodeType.EndElement:
							if(rdr.Name.Equals(endtag))
							{
								fIsDone = true;
							}
							break;
					}
				}
			}
			return sb.ToString();
		}

		// reads until end inclusive
		private void ReadDoc(XmlReader rdr)
		{
			Doc d = new Doc();
			System.Drawing.Image img = null;
			string extraSearchString = "";

			// This is the id from the file. It is only used to map the file's associations to this
			// entry.
			long id = asLong(rdr.GetAttribute("id"));

			d.Name = asString(rdr.GetAttribute("name"));
			d.Uri = asString(rdr.GetAttribute("uri"));
			d.LastUsed = asDateTime(rdr.GetAttribute("last-used"));
			d.TimesUsed = asDouble(rdr.GetAttribute("times-used"));
			d.Rank = asInt(rdr.GetAttribute("rank"));
			d.Tag = asString(rdr.GetAttribute("tag"));
			d.Status = asString(rdr.GetAttribute("status"));
			// An empty status becomes the "none" status so the stored value is never blank.
			if(d.Status.Equals("")) d.Status = Doc.STATUS_NONE.ToString();

			d.Note = "";		// default
			d.Description = "";	// default

			if(!rdr.IsEmptyElement)
			{
				bool fIsDone = false;
				while(!fIsDone && rdr.Read())
				{
					switch(rdr.NodeType)
					{
						case XmlNodeType.Element:
							if(rdr.Name.Equals("note"))
							{
								d.Note = asString(this.ReadTextValue(rdr, "note"));
							}
							else
							{
								if(rdr.Name.Equals("description"))
								{
									d.Description = asString(this.ReadTextValue(rdr, "description"));
								}
								else
								{
									if(rdr.Name.Equals("image"))
									{
										img = asImage(this.ReadTextValue(rdr, "image"));
									}
									else
									{
										if(rdr.Name.Equals("search"))
										{
											// The leading space keeps these words apart from the
											// other searchable text when the two are joined.
											extraSearchString = " " + asString(this.ReadTextValue(rdr, "search")).Trim();
										}
									}
								}
							}
							break;

						case XmlNodeType.EndElement:
							if(rdr.Name.Equals("doc"))
							{
								fIsDone = true;
							}
							break;
					}
				}
			}

			// store document in database, if it doesn't already exist
			bool replaced = false;
			try
			{
				// Matching on the address makes a second import of the same file reuse the
				// existing row instead of creating a duplicate.
				Doc db = DocPeer.LoadByUri(this.model.Connection, d.Uri);	// use uri instead, ids might be different

				// An existing row with rank 0 is replaced by the imported one rather than kept.
				if(db != null && db.Rank == 0)
				{
					// get rid of silly deletes & gets & such, pesky chrome
					DocPeer.Delete(this.model.Connection, db);
					db = null;
					replaced = true;
				}

				if(db == null)
				{
					DocPeerBase.Insert(this.model.Connection, d);
					// Insert fills in d.Id, so both of these updates must come after it.
					DocPeerBase.UpdateImage(this.model.Connection, d.Id, img);
					DocPeerBase.UpdateSearch(this.model.Connection, d.Id, extraSearchString);

					if(id != 0) this.docTable[id] = d.Id;
				}
				else
				{
					if(id != 0) this.docTable[id] = db.Id;
				}
			}
			catch(Exception ex)
			{
				// just don't insert, or map the id; a deleted row that was not replaced undoes the
				// whole import instead of being lost
				if(replaced) throw;
			}
			finally
			{
				if(img != null) img.Dispose();
			}
		}


		// reads until end inclusive
		private void ReadPackage(XmlReader rdr)
		{
			Package p = new Package();

			long id = asLong(rdr.GetAttribute("id"));

			p.Name = asString(rdr.GetAttribute("name"));

			string icon = asString(rdr.GetAttribute("icon"));
			// With no icon attribute, the icon name is taken from the package name, for example
			// "Work" becomes "Work.gif".
			if(icon.Equals("")) icon = p.Name + ".gif";
			p.Icon = icon;

			p.Notes = "";		// default

			if(!rdr.IsEmptyElement)
			{
				bool fIsDone = false;
				while(!fIsDone && rdr.Read())
				{
					switch(rdr.NodeType)
					{
						case XmlNodeType.Element:
							if(rdr.Name.Equals("note"))
							{
								p.Notes = asString(this.ReadTextValue(rdr, "note"));
							}
							break;

						case XmlNodeType.EndElement:
							if(rdr.Name.Equals("package"))
							{
								fIsDone = true;
							}
							break;
					}
				}
			}

			// store package in database
			try
			{
				// Packages are matched by name, so two packages with the same name in the file
				// share one database row.
				Package db = PackagePeer.LoadByName(this.model.Connection, p.Name);

				if(db == null)
				{
					PackagePeerBase.Insert(this.model.Connection, p);
					if(id != 0) this.packageTable[id] = p.Id;
				}
				else
				{
					if(id != 0) this.packageTable[id] = db.Id;
				}

			}
			catch(Exception ex)
			{
				// just don't insert or map the id
			}
		}

		// reads doc/package association and stores appropriately
		private void ReadPackageAsg(XmlReader rdr)
		{
			// The file's ids are turned into database ids here. This only works for docs and
			// packages read earlier in the file.
			long did = asLong(rdr.GetAttribute("did"));
			long pid = asLong(rdr.GetAttribute("pid"));

			// for each package with docs, store associations
			if(this.docTable.Contains(did) && this.packageTable.Contains(pid))
			{
				long dbdid = (long)this.docTable[did];
				long dbpid = (long)this.packageTable[pid];

				if(!this.docLists.Contains(dbpid))
				{
					this.docLists[dbpid] = new ArrayList();
				}

				((ArrayList)this.docLists[dbpid]).Add(dbdid);
			}
		}

		// reads until end inclusive
		private void ReadContact(XmlReader rdr)
		{
			Contact c = new Contact();

			long id = asLong(rdr.GetAttribute("id"));

			c.DisplayName = asString(rdr.GetAttribute("display-name"));
			c.Email = asString(rdr.GetAttribute("email"));
			c.LastSent = asDateTime(rdr.GetAttribute("last-sent"));

			if(!rdr.IsEmptyElement)
			{
				bool fIsDone = false;
				while(!fIsDone && rdr.Read())
				{
					XmlNodeType nodeType = rdr.NodeType;

					if(nodeType == XmlNodeType.EndElement && rdr.Name.Equals("contact"))
					{
						fIsDone = true;
					}
				}
			}

			// store contact in database, if it doesn't already exist
			try
			{
				// Contacts are matched by display name, so contacts with the same name merge into
				// one.
				Contact db = ContactPeer.LoadByDisplayName(this.model.Connection, c.DisplayName);	// use display name instead, ids might be different

				if(db == null)
				{
					ContactPeerBase.Insert(this.model.Connection, c);
					if(id != 0) this.contactTable[id] = c.Id;
				}
				else
				{
					if(id != 0) this.contactTable[id] = db.Id;
				}
			}
			catch(Exception ex)
			{
				// just don't insert, or map the id
			}
		}

		// reads until end inclusive
		private void ReadProperty(XmlReader rdr)
		{
			Property p = new Property();

			long id = asLong(rdr.GetAttribute("id"));

			p.Name = asString(rdr.GetAttribute("name"));
			p.Val = asString(rdr.GetAttribute("val"));

			if(!rdr.IsEmptyElement)
			{
				bool fIsDone = false;
				while(!fIsDone && rdr.Read())
				{
					XmlNodeType nodeType = rdr.NodeType;

					if(nodeType == XmlNodeType.EndElement && rdr.Name.Equals("property"))
					{
						fIsDone = true;
					}
				}
			}

			// store property in database, if it doesn't already exist
			try
			{
				// Settings that already exist locally are kept as they are and never overwritten.
				if(!PropertyPeer.PropertyExists(this.model.Connection, p.Name))
				{
					PropertyPeer.SetString(this.model.Connection, p.Name, p.Val);
				}
			}
			catch(Exception ex)
			{
				// just don't insert
			}
		}

		private void ReadIcon(XmlReader rdr)
		{
			string name = asString(rdr.GetAttribute("name"));
			// The name must be taken before ReadTextValue, because the reader moves past the
			// element's attributes.
			System.Drawing.Image img = asImage(this.ReadTextValue(rdr, "icon"));

			// basic checks
			if(name.EndsWith(".png") &&
			 name.Equals(Path.GetFileName(name)) &&
			 img != null && img.Height == 64 && img.Width == 64)
			{
				string fullPath = Path.Combine(
				 PathTool.GetPath("package.images.user",    "packageimages"),
				 name);

				try
				{
					img.Save(fullPath, System.Drawing.Imaging.ImageFormat.Png);
				}
				catch(Exception ex)
				{
					// whatever
				}
			}
			if(img != null) img.Dispose();
		}

		// reads until end inclusive
		private void ReadDelivery(XmlReader rdr)
		{
			Delivery d = new Delivery();

			long id = asLong(rdr.GetAttribute("id"));

			// get packageid, contactid

			long packageid = asLong(rdr.GetAttribute("package"));
			long contactid = asLong(rdr.GetAttribute("contact"));

			bool missing = true;

			// Deliveries only resolve if their package and contact come earlier in the file.
			// Otherwise the element is still read to its end, but nothing is stored.
			if(this.packageTable.Contains(packageid) && this.contactTable.Contains(contactid))
			{
				missing = false;

				d.Package = (long)this.packageTable[packageid];
				d.Contact = (long)this.contactTable[contactid];

				d.Subject = asString(rdr.GetAttribute("subject"));
				d.Message = asString(rdr.GetAttribute("message"));

				d.Style = asString(rdr.GetAttribute("style"));
				if(d.Style.Equals("")) d.Style = Delivery.EmailStyle.Default.ToString();

				d.Time = asDateTime(rdr.GetAttribute("time"));
			}

			if(!rdr.IsEmptyElement)
			{
				bool fIsDone = false;
				while(!fIsDone && rdr.Read())
				{
					XmlNodeType nodeType = rdr.NodeType;

					if(nodeType == XmlNodeType.EndElement && rdr.Name.Equals("delivery"))
					{
						fIsDone = true;
					}
				}
			}

			// stop looking if this one is missing a package or contact
			if(missing) return;

			// store delivery in database, if it doesn't already exist
			try
			{
				// Two deliveries with the same time are treated as the same one, so only the first
				// is kept.
				Delivery db = DeliveryPeer.LoadByTime(this.model.Connection, d.Time);

				if(db == null)
				{
					DeliveryPeerBase.Insert(this.model.Connection, d);
				}
			}
			catch(Exception ex)
			{
				// just don't insert
			}
		}

		// reads until end inclusive
		private void ReadExport(XmlReader rdr)
		{
			string time = rdr.GetAttribute("export-time");
			string source = rdr.GetAttribute("source");

			if(!rdr.IsEmptyElement)
			{
				while(rdr.Read())
				{
					switch(rdr.NodeType)
					{
						case XmlNodeType.Element:
							if(rdr.Name.Equals("doc"))
							{
								this.ReadDoc(rdr);
							}
							else if(rdr.Name.Equals("package"))
							{
								this.ReadPackage(rdr);
							}
							else if(rdr.Name.Equals("contact"))
							{
								this.ReadContact(rdr);
							}
							else if(rdr.Name.Equals("property"))
							{
								this.ReadProperty(rdr);
							}
							else if(rdr.Name.Equals("icon"))
							{
								this.ReadIcon(rdr);
							}

							else if(rdr.Name.Equals("package-asg"))
							{
								this.ReadPackageAsg(rdr);
							}
							else if(rdr.Name.Equals("delivery"))
							{
								this.ReadDelivery(rdr);
							}
							break;

						case XmlNodeType.EndElement:
							// Ends at the export element's own end tag. Each Read method has
							// already consumed its own end tag.
							if(rdr.Name.Equals("export")) return;
							break;
					}
				}
			}
		}

		// expect to be in the position where the root is
		public void Import(TextReader sdr)
		{
			// gets out invalid xml header portion
			// NOTE: this solution relies on xml files
			// being encoded in utf-8, which they seem to be
			char[] buf = new char[1];
			// Skips any characters before the first '<' so XmlTextReader starts at markup. If no
			// '<' is found, the whole input is consumed.
			while(sdr.Peek() != '<' && sdr.Peek() != -1)
			{
				sdr.Read(buf,0,1);			
			}

			// read export, eat tabs and whitespace

			XmlTextReader rdr = null;
			try
			{
				rdr = new XmlTextReader(sdr);
				// Turning off the resolver stops the file from pulling in external DTDs or
				// entities.
				rdr.XmlResolver = null;

				// The whole import runs in one transaction. Any exception that escapes the Read
				// methods undoes everything already inserted.
				this.model.Connection.beginTransaction();

				while(rdr.Read())
				{
					if(rdr.NodeType == XmlNodeType.Element &&
					   rdr.Name.Equals("export"))
					{
						this.ReadExport(rdr);
					}
				}

				// append packages

				foreach(long key in this.docLists.Keys)
				{
					PackageListPeer.AppendDocsToPackage(this.model.Connection, key, (IList)this.docLists[key]);
				}

				this.model.Connection.commit();

				rdr.Close();
			}
			catch(Exception ex)
			{
				// Everything is undone and the error is passed on, so the caller can tell that the
				// import failed.
				try{this.model.Connection.rollback();}catch(Exception ex2){}
				if(rdr != null) rdr.Close();
				throw;
			}
		}
	}
}
