/*
 * Writes the application's database content as one indented XML document with an "export" root, so
 * it can be moved out of the program as text. The two public entry points, ExportAll and
 * ExportByPackages, each wrap the caller's TextWriter, stamp the root with time, version and
 * source attributes, then fetch lists through the model's connection. Each list goes through a
 * Process* helper that writes one wrapper element, and each item goes through a per-item writer.
 * Docs, packages, icons and package assignments are written by both entry points; contacts,
 * properties and deliveries only by ExportAll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using MiveLinDomain;
using MiveLinDomain.Database;


namespace Util {

	/// <summary>
	/// Export to 1.0 XML format.
	/// </summary>
	public class Exporter {

		/*---------------------------------------------------------------
		 * Ctor
		 *-------------------------------------------------------------*/
		private MiveLinDomain.Model model;

		/// <summary>
		/// The model is kept for its Connection, which every export uses both for the list queries
		/// and for the per-doc image and search loads.
		/// </summary>
		public Exporter(MiveLinDomain.Model model) {
			this.model = model;
		}

		/*---------------------------------------------------------------
		 * Process a Doc object
		 *-------------------------------------------------------------*/
		private void ProcessDoc(XmlTextWriter xml, Doc doc) {
			// All attributes are written before any child element, because XmlTextWriter does not
			// allow attributes once child content has started under an element.
			xml.WriteStartElement("doc");
				xml.WriteAttributeString("id", Convert.ToString(doc.Id));
				xml.WriteAttributeString("name", doc.Name);
				xml.WriteAttributeString("uri", doc.Uri);
				xml.WriteAttributeString("rank", Convert.ToString(doc.Rank));
				xml.WriteAttributeString("tag", doc.Tag);
				xml.WriteAttributeString("last-used", ConvertTool.toString(doc.LastUsed));
				xml.WriteAttributeString("times-used", Convert.ToString(doc.TimesUsed));
				xml.WriteAttributeString("status", doc.Status);
				// A null or empty note produces no "note" element at all, rather than an empty
				// one; the same rule applies to description and search below.
				if (doc.Note != null && doc.Note.Length > 0) {
					xml.WriteStartElement("note");
					xml.WriteString(doc.Note);
					xml.WriteEndElement();
				}
				if (doc.Description != null && doc.Description.Length > 0) {
					xml.WriteStartElement("description");
					xml.WriteString(doc.Description);
					xml.WriteEndElement();
				}

				// Image & Search
				Image image = DocPeerBase.LoadImage(model.Connection, doc.Id);
				// The image is fetched from the database per doc by its id and written as text
				// using ConvertTool.toString. It is disposed only after it has been written; a
				// null image simply leaves out the "image" element.
				if (image != null) {
					xml.WriteStartElement("image");
					xml.WriteString(ConvertTool.toString(image));
					xml.WriteEndElement();
					image.Dispose();
				}
				// Search text is a second separate load per doc, so exporting N docs costs 2N
				// extra queries beyond the list query.
				string search = DocPeerBase.LoadSearch(model.Connection, doc.Id);
				if (search != null && search.Length > 0) {
					xml.WriteStartElement("search");
					xml.WriteString(search);
					xml.WriteEndElement();
				}

			xml.WriteEndElement();
		}

		/*---------------------------------------------------------------
		 * Package
		 *-------------------------------------------------------------*/
		private void ProcessPackage(XmlTextWriter xml, Package package) {
			// The package's Notes are written under the same element name "note" that docs use,
			// and are skipped when null or empty.
			xml.WriteStartElement("package");
				xml.WriteAttributeString("id", Convert.ToString(package.Id));
				xml.WriteAttributeString("name", package.Name);
				xml.WriteAttributeString("icon", package.Icon);
				if (package.Notes != null && package.Notes.Length > 0) {
					xml.WriteStartElement("note");
					xml.WriteString(package.Notes);
					xml.WriteEndElement();
				}
			xml.WriteEndElement();
		}

		/*---------------------------------------------------------------
		 * Contact
		 *-------------------------------------------------------------*/
		private void ProcessContact(XmlTextWriter xml, Contact contact) {
			// A contact has only attributes; last-sent goes through ConvertTool.toString like the
			// other date fields.
			xml.WriteStartElement("contact");
				xml.WriteAttributeString("id", Convert.ToString(contact.Id));
				xml.WriteAttributeString("display-name", contact.DisplayName);
				xml.WriteAttributeString("email", contact.Email);
				xml.WriteAttributeString("last-sent", ConvertTool.toString(contact.LastSent));
			xml.WriteEndElement();
		}

		/*---------------------------------------------------------------
		 * Property
		 *-------------------------------------------------------------*/
		private void ProcessProperty(XmlTextWriter xml, Property property) {
			// A property is written as a flat name/val pair together with its id.
			xml.WriteStartElement("property");
				xml.WriteAttributeString("id", Convert.ToString(property.Id));
				xml.WriteAttributeString("name", property.Name);
				xml.WriteAttributeString("val", property.Val);
			xml.WriteEndElement();
		}


		/*---------------------------------------------------------------
		 * Icon
		 *-------------------------------------------------------------*/
		private void ProcessIcon(XmlTextWriter xml, string name) {
			// Encode the icon image as text and export it
			Image image = PathTool.GetIconImage(name);
			// An icon name for which PathTool returns no image is silently dropped, so the "icons"
			// section can hold fewer entries than the name list.
			if (image != null) {
				xml.WriteStartElement("icon");
					xml.WriteAttributeString("name", name);
					xml.WriteString(ConvertTool.toString(image));
				xml.WriteEndElement();
				image.Dispose();
			}
		}

		/*---------------------------------------------------------------
		 * PackageAsg
		 *-------------------------------------------------------------*/
		private void ProcessPackageAsg(XmlTextWriter xml, PackageList packageList) {
			// A package assignment carries only ids: pid is the package id and did the doc id. A
			// reader must match them against the "id" attributes written in the packages and docs
			// sections.
			xml.WriteStartElement("package-asg");
				xml.WriteAttributeString("id", Convert.ToString(packageList.Id));
				xml.WriteAttributeString("pid", Convert.ToString(packageList.Package));
				xml.WriteAttributeString("did", Convert.ToString(packageList.Doc));
			xml.WriteEndElement();
		}

		/*---------------------------------------------------------------
		 * Deliveries
		 *-------------------------------------------------------------*/
		private void ProcessDelivery(XmlTextWriter xml, Delivery delivery) {
			// A delivery refers to its package and contact by id, which matches entries in the
			// packages and contacts sections of the same export.
			xml.WriteStartElement("delivery");
				xml.WriteAttributeString("id", Convert.ToString(delivery.Id));
				xml.WriteAttributeString("package", Convert.ToString(delivery.Package));
				xml.WriteAttributeString("contact", Convert.ToString(delivery.Contact));
				xml.WriteAttributeString("subject", delivery.Subject);
				xml.WriteAttributeString("message", delivery.Message);
				xml.WriteAttributeString("style", delivery.Style);
				xml.WriteAttributeString("time", ConvertTool.toString(delivery.Time));
			xml.WriteEndElement();               
		}

		/*---------------------------------------------------------------
		 * Process Lists
		 *-------------------------------------------------------------*/
		private void ProcessDocs(XmlTextWriter xml, IList list) {
			// Each list helper casts every item in the foreach, so an item of another type throws
			// InvalidCastException partway through, after the wrapper has been opened. An empty
			// list still writes an empty wrapper element.
			xml.WriteStartElement("docs");
				foreach (Doc doc in list) {
					ProcessDoc(xml, doc);
				}
			xml.WriteEndElement();
		}
		private void ProcessPackages(XmlTextWriter xml, IList list) {
			xml.WriteStartElement("packages");
				foreach (Package package in list) {
					ProcessPackage(xml, package);
				}
			xml.WriteEndElement();
		}
		private void ProcessContacts(XmlTextWriter xml, IList list) {
			xml.WriteStartElement("contacts");
				foreach (Contact contact in list) {
					ProcessContact(xml, contact);
				}
			xml.WriteEndElement();
		}
		private void ProcessProperties(XmlTextWriter xml, IList list) {
			xml.WriteStartElement("properties");
				foreach (Property property in list) {
					ProcessProperty(xml, property);
				}
			xml.WriteEndElement();
		}
		private void ProcessIcons(XmlTextWriter xml, IList list) {
			// Unlike the other sections, "icons" is left out entirely when the name list is empty.
			if (list.Count > 0) {
				xml.WriteStartElement("icons");
					foreach (string name in list) {
						ProcessIcon(xml, name);
					}
				xml.WriteEndElement();
			}
		}
		private void ProcessPackageList(XmlTextWriter xml, IList list) {
			xml.WriteStartElement("package-list");
				foreach (PackageList packageList in list) {
					ProcessPackageAsg(xml, packageList);
				}
			xml.WriteEndElement();
		}
		private void ProcessDeliveries(XmlTextWriter xml, IList list) {
			xml.WriteStartElement("deliveries");
				foreach (Delivery delivery in list) {
					ProcessDelivery(xml, delivery);
				}
			xml.WriteEndElement();
		}

		/*---------------------------------------------------------------
		 * Export
		 *-------------------------------------------------------------*/
		public void ExportAll(TextWriter tw) {
			// The output is indented by four spaces per level and written straight into the
			// caller's TextWriter.
			XmlTextWriter xml = new XmlTextWriter(tw);
			xml.Formatting = Formatting.Indented;
			xml.Indentation = 4;

			xml.WriteStartDocument();
				xml.WriteStartElement("export");
					// The export time is taken from the local clock when the export starts and is
					// formatted by DateTool.
					xml.WriteAttributeString("export-time", 
												DateTool.format(DateTime.Now));

					xml.WriteAttributeString("export-version", "1001");
					xml.WriteAttributeString("source", "Peer>Mark Exporter");

					// The section order is fixed: docs and packages come first, then contacts and
					// properties, then icons, and last the assignments and deliveries that refer
					// back to them by id.
					ProcessDocs(xml, DocPeerBase.List(model.Connection, ""));
					ProcessPackages(xml, PackagePeerBase.List(model.Connection, ""));
					ProcessContacts(xml, ContactPeerBase.List(model.Connection, ""));
					ProcessProperties(xml, PropertyPeerBase.List(model.Connection, ""));
					ProcessIcons(xml, PackagePeer.GetDistinctCustomIcons(model.Connection));
					ProcessPackageList(xml, PackageListPeerBase.List(model.Connection, ""));
					ProcessDeliveries(xml, DeliveryPeerBase.List(model.Connection, ""));

				xml.WriteEndElement();
			xml.WriteEndDocument();

			// Closing the XmlTextWriter flushes it and also closes the caller's TextWriter, so the
			// caller cannot write to it afterwards.
			xml.Close();
		}

		/*---------------------------------------------------------------
		 * ExportByPackages
		 *-------------------------------------------------------------*/
		public void ExportByPackages(TextWriter tw, IList packageIds) {
			XmlTextWriter xml = new XmlTextWriter(tw);
			xml.Formatting = Formatting.Indented;
			xml.Indentation = 4;

			xml.WriteStartDocument();
				xml.WriteStartElement("export");
					xml.WriteAttributeString("export-time", 
												DateTool.format(DateTime.Now));

					xml.WriteAttributeString("export-version", "1001");
					xml.WriteAttributeString("source", "Peer>Mark Exporter");

					// The same packageIds list drives all four queries. Only docs assigned to
					// those packages, the packages themselves, their custom icons and their
					// assignments are exported; contacts, properties and deliveries are not.
					IList idocs = PackageListPeer.GetDocsByPackageIds(model.Connection, packageIds);
					IList ipackages = PackagePeer.GetPackagesByPackageIds(model.Connection, packageIds);
					IList iicons = PackagePeer.GetDistinctCustomIconsByPackageIds(model.Connection, packageIds);
					IList ipackageList = PackageListPeer.GetPackageListByPackageIds(model.Connection, packageIds);

					// These sections are written in the same relative order as in ExportAll, so
					// both exports share one layout minus the missing sections.
					ProcessDocs(xml, idocs);
					ProcessPackages(xml, ipackages);
					ProcessIcons(xml, iicons);
					ProcessPackageList(xml, ipackageList);

				xml.WriteEndElement();
			xml.WriteEndDocument();

			// As in ExportAll, this also closes the caller's TextWriter.
			xml.Close();
		}
		
	}
}
