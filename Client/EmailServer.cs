/*
 * Persists the SMTP, sender and proxy settings as connection properties, and turns bookmark
 * packages into an HTML mail that is sent directly over SMTP, sent through the peer mail service,
 * or shown in a preview window. Each send path first sets the mode, clears the temp image folder
 * and then calls ComposeBody. ComposeBody writes an XML tree of packages, bookmarks, banners and
 * icons, and runs it through an XSL stylesheet to get the HTML. While it builds the tree it fills
 * an image list, and an image's position in that list fixes its content id, so the send code can
 * pair each file with the reference in the body. The mode, chosen per call, decides whether images
 * are referenced as "cid:" ids, bare ids or local file paths.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.Xml.XPath;
using System.Windows.Forms;
using MiveLinDomain.Database;
using System.Xml.Xsl;
using Util;

namespace Client
{
	public class EmailServer
	{

		public enum EmailServerMode { LOCAL, REMOTE, PREVIEW };

		private MiveLinDomain.Model model;
		/// <summary>
		/// Read by SaveTempImage and SavePermanentImage to choose how an image is referenced, so
		/// each public send or preview method sets it before composing the body.
		/// </summary>
		private EmailServerMode mode;
		private string localImageCIDPrefix = "cid:";
		private string remoteImageCIDPrefix = ""; 
		/// <summary>
		/// Taken once at construction, so the temp image files written by one instance share a
		/// prefix and differ only by list index, e.g. prefix_img0.jpeg, prefix_img1.jpeg.
		/// </summary>
		private string tmpnamePrefix;


		/// <summary>
		/// Starts in PREVIEW mode until one of the send or preview methods switches it.
		/// </summary>
		public EmailServer(MiveLinDomain.Model model)
		{
			this.model = model;
			this.mode = EmailServerMode.PREVIEW;
			this.tmpnamePrefix = DateTime.Now.ToString("yyyyMMdd'T'HHmmss");
		}
		//
		//	properties
		//
		public string ServerHost
		{
			// Each setting is stored under a fixed key on the model's connection. The getter's
			// last argument is the value returned when nothing is stored: 25 for the port, 30 for
			// the timeout and 8080 for the proxy port.
			set { MiveLinDomain.PropertyPeer.SetString(this.model.Connection, "email.server.host", value);}	
			get { return MiveLinDomain.PropertyPeer.GetString(this.model.Connection, "email.server.host", "");}
		}
		public int ServerPort
		{
			set { MiveLinDomain.PropertyPeer.SetInteger(this.model.Connection, "email.server.port", value);}	
			get { return MiveLinDomain.PropertyPeer.GetInteger(this.model.Connection, "email.server.port", 25);}
		}
		public int ServerTimeout
		{
			set	{ MiveLinDomain.PropertyPeer.SetInteger(this.model.Connection, "email.server.timeout", value); }
			get	{ return MiveLinDomain.PropertyPeer.GetInteger(this.model.Connection, "email.server.timeout", 30); }
		}
		public string AccountName
		{
			set { MiveLinDomain.PropertyPeer.SetString(this.model.Connection, "email.server.account.name", value);}	
			get { return MiveLinDomain.PropertyPeer.GetString(this.model.Connection, "email.server.account.name", "");}
		}
		public string AccountPassword
		{
			set 
			{ 
				// The value is encrypted before it is stored, and the getter decrypts with the
				// same key string, so the two must change together.
				String s = EncDec.Encrypt(value, "ENCRYPTION_KEY_PLACEHOLDER");
				MiveLinDomain.PropertyPeer.SetString(this.model.Connection, "email.server.account.password", s);
			}
			get 
			{
				String s = MiveLinDomain.PropertyPeer.GetString(this.model.Connection, "email.server.account.password", null);
				try 
				{
					// An absent password reads as an empty string, and a stored value that fails
					// to decrypt is returned exactly as stored.
					if (null == s)
						return "";
					else
						return EncDec.Decrypt(s, "ENCRYPTION_KEY_PLACEHOLDER"); 
				}
				catch (Exception) 
				{
					return s;
				}
			}
		}
		public string SenderName
		{
			set { MiveLinDomain.PropertyPeer.SetString(this.model.Connection, "email.sender.name", value);}
			get { return MiveLinDomain.PropertyPeer.GetString(this.model.Connection, "email.sender.name", "");}
		}
		public string SenderEmail
		{
			set	{ MiveLinDomain.PropertyPeer.SetString(this.model.Connection, "email.sender.email", value);}
			get	{ return MiveLinDomain.PropertyPeer.GetString(this.model.Connection, "email.sender.email", "");}
		}
		public string ProxyUrl
		{
			get
			{
				String a = this.ProxyAddress;
				if (a.Equals(""))
					return null;
				return "http://" + a + ":" + Convert.ToString(this.ProxyPortNumber);
			}

		}
		public string ProxyAddress
		{
			set 
			{ 
				String s = value.ToLower();
				if (s.StartsWith("http://"))
				{
					s = value.Substring(7);
				}
				else
				{
					s = value;
				}
				
				MiveLinDomain.PropertyPeer.SetString(this.model.Connection, "email.proxy.address", s);
			}
			get {return MiveLinDomain.PropertyPeer.GetString(this.model.Connection, "email.proxy.address", "");}
		}
		public int ProxyPortNumber
		{
			set {MiveLinDomain.PropertyPeer.SetInteger(this.model.Connection, "email.proxy.port", value);}	
			get { return MiveLinDomain.PropertyPeer.GetInteger(this.model.Connection, "email.proxy.port", 8080);}
		}
		public bool UsePeerEmailServer
		{
			set { MiveLinDomain.PropertyPeer.SetBoolean(this.model.Connection, "email.server.useremote", value);}
			get { return MiveLinDomain.PropertyPeer.GetBoolean(this.model.Connection, "email.server.useremote", true);}
		}
		public bool Configured
		{
			get 
			{  
				// Sender email and name are both required, and a server host is needed only when
				// the peer server is not used. An empty host with UsePeerEmailServer true still
				// counts as configured.
				return ((0 < this.SenderEmail.Length) && (0 < this.SenderName.Length) && 
					     (this.UsePeerEmailServer || 0 < this.ServerHost.Length));
			}
		}

		private String ImageIndexToContentId(int n) 
		{
			// Index n gives the id "img" + n + the fixed domain. SendPackagesLocal and
			// SendPackagesRemote rebuild these ids from list positions, so they must match what
			// was written into the body.
			return "img" + Convert.ToString(n) + "@example-software.example";
		}

		private String ImageIndexToFilename(int n) 
		{
			return this.tmpnamePrefix + "_img" + Convert.ToString(n);
		}
		private String SaveTempImage(System.Drawing.Image image, String tmpdir, IList imageList)
		{
			// The file name comes from the current list count, and the file is added at that same
			// position, so its index, its file name and its content id all agree.
			String tmpname = this.ImageIndexToFilename(imageList.Count);  
			String f = Path.Combine(tmpdir, (tmpname + ".jpeg")); 
			image.Save(f, ImageFormat.Jpeg);
			imageList.Add(f);
			switch(this.mode){
				// LOCAL returns "cid:" plus the id, PREVIEW returns the file path so the preview
				// can load the file, and REMOTE returns the bare id.
				case EmailServerMode.LOCAL: return this.localImageCIDPrefix + ImageIndexToContentId(imageList.Count-1);
				case EmailServerMode.PREVIEW: return f;
				case EmailServerMode.REMOTE:
				default: return this.remoteImageCIDPrefix + ImageIndexToContentId(imageList.Count-1);
			}
		}

		private static ImageCodecInfo GetEncoderInfo(String mimeType)
		{
			int j;
			ImageCodecInfo[] encoders;
			encoders = ImageCodecInfo.GetImageEncoders();
			for(j = 0; j < encoders.Length; ++j)
			{
				if(encoders[j].MimeType == mimeType)
				{
					return encoders[j];
				}
			}
			return null;
		}
		private String SavePermanentImage(String fullpath, IList imageList)
		{
			// A path already in the list reuses its index, so a rating image used by many
			// bookmarks is embedded once. Only new paths are appended.
			int i = imageList.IndexOf(fullpath);
			if (-1 == i) {
				imageList.Add(fullpath);
				i = (imageList.Count-1);
			}

			switch(this.mode){
				case EmailServerMode.LOCAL: return this.localImageCIDPrefix + ImageIndexToContentId(i);
				case EmailServerMode.PREVIEW: return fullpath;
				case EmailServerMode.REMOTE:
				default: return this.remoteImageCIDPrefix + ImageIndexToContentId(i);
			}
		}

		//
		//	xml things 
		//
		private void XmlPeer(XmlTextWriter xml, String tmpdir, IList imageList)
		{
			// The logo is added after all packages, so its index follows every package image.
			String logo = this.SavePermanentImage(Path.Combine(PathTool.GetPath("images", "images"), "peer_logo_64px.gif"), imageList);
			String home = PathTool.GetURL("url.home", "http://www.example-software.example/index.php");
			String download = PathTool.GetURL("url.download", "http://www.example-software.example/download.php");

			xml.WriteStartElement("peer");
			xml.WriteAttributeString("logo", logo);
			xml.WriteAttributeString("download", download);
			xml.WriteAttributeString("home", home);
			xml.WriteEndElement();
		}
		private void XmlNote(XmlTextWriter xml, MiveLinDomain.Doc doc)
		{
			String note = doc.Note;
			// Line breaks become the "~br~" token so that WriteString's escaping leaves them
			// alone. ComposeBody later turns the token into a real <br/> element.
			note = note.Replace("\r\n", "~br~");
			note = note.Replace("\n", "~br~");

			xml.WriteStartElement("note");
			xml.WriteString(note);
			xml.WriteEndElement();
		}
		private void XmlBanner(XmlTextWriter xml, MiveLinDomain.Doc doc, string tmpdir, IList imageList, System.Drawing.Image image)
		{
			// A null image means the bookmark gets no banner element.
			if (null == image)
				return;

			const int WIDTH = 196;
			const int HEIGHT = 40;
			System.Drawing.Image framedImage = new Bitmap(WIDTH + 2, HEIGHT + 2);
			Graphics framedGraphics = Graphics.FromImage(framedImage);
			const int XADD = 1;
			const int YADD = 1;
			// Only the top-left 196×40 pixels of the source are copied, so a larger banner is
			// cropped and a smaller one leaves the rest of the frame blank. The copy lands at
			// (1,1), inside the border.
			Rectangle src = new Rectangle(0, 0, WIDTH, HEIGHT);
			Rectangle dest = new Rectangle(XADD, YADD, WIDTH, HEIGHT);
			Pen pen = new Pen(Color.Gray, 1.0f); 
			// The border starts at 0,0 and runs round the image on the bitmap's outermost pixels,
			// so the bitmap is two pixels wider and higher than the image.
			Rectangle border = new Rectangle(XADD-1, YADD-1, WIDTH+1, HEIGHT+1);
			framedGraphics.DrawRectangle(pen, border);
			framedGraphics.DrawImage(image, dest, src, GraphicsUnit.Pixel);
			pen.Dispose();
			framedGraphics.Dispose();
			// The framed bitmap is saved as a new JPEG on every call, since a generated image has
			// no lasting path to reuse.
			String fullpath = SaveTempImage(framedImage, tmpdir, imageList);
			framedImage.Dispose();
			xml.WriteStartElement("banner");
			xml.WriteAttributeString("image", fullpath);
			xml.WriteEndElement();
		}
		private void XmlBookmark(XmlTextWriter xml, MiveLinDomain.Doc doc, string tmpdir, IList imageList)
		{
			int rank = doc.Rank;
			// The rank is clamped to 0..5 only to pick a rating image, e.g. 7 uses rating5.gif.
			// The "stars" attribute still carries the raw doc.Rank.
			if (rank < 0)		rank = 0;
			if (rank > 5)		rank = 5;
			String name = doc.Name;
			String uri = doc.Uri;
			String image = this.SavePermanentImage(Path.Combine(PathTool.GetPath("images", "images"), "rating" + rank + ".gif"), imageList);
			String stars = doc.Rank.ToString();

			xml.WriteStartElement("bookmark");
			xml.WriteAttributeString("name", name);
			xml.WriteAttributeString("uri", uri);
			xml.WriteAttributeString("rating", image);
			xml.WriteAttributeString("stars", stars);

			// The banner is written whenever one loads. The style's banners flag only reaches the
			// stylesheet as an attribute.
			System.Drawing.Image banner = MiveLinDomain.DocPeerBase.LoadImage(this.model.Connection, doc.Id);
			if (null != banner) 
			{ 
				this.XmlBanner(xml, doc, tmpdir, imageList, banner);
				// Disposed here because XmlBanner has already saved its framed copy to disk.
				banner.Dispose();
			}
			this.XmlNote(xml, doc);

			xml.WriteEndElement();
		}
		private void XmlBookmarks(XmlTextWriter xml, MiveLinDomain.Package package, string tmpdir, IList imageList, ref int numLinks)
		{
			xml.WriteStartElement("bookmarks");
			IList docs = MiveLinDomain.PackageListPeer.GetDocsByPackage(this.model.Connection, package);
			foreach (MiveLinDomain.Doc doc in docs){ 
				this.XmlBookmark(xml, doc, tmpdir, imageList);
				// The counter is passed by ref through XmlPackage, so it totals bookmarks over all
				// packages.
				numLinks++;
			}	
			xml.WriteEndElement();
		}
		private void XmlDescription(XmlTextWriter xml, String description)
		{
			description = description.Replace("\r\n", "~br~");
			description = description.Replace("\n", "~br~");

			xml.WriteStartElement("description");
			xml.WriteString(description);
			xml.WriteEndElement();
		}
		private void XmlIcon(XmlTextWriter xml, MiveLinDomain.Package package, string tmpdir, IList imageList)
		{
			String fullpath = PathTool.GetIconFullPath(package.Icon);
			// A package with no resolvable icon path gets no icon element.
			if (null != fullpath) 
			{ 
				String cid = this.SavePermanentImage(fullpath, imageList);
				String name = System.IO.Path.GetFileNameWithoutExtension(fullpath);
			
				xml.WriteStartElement("icon");
				xml.WriteAttributeString("image", cid);
				xml.WriteAttributeString("name", name);
				xml.WriteEndElement();
			}
		}
		private void XmlPackage(XmlTextWriter xml, MiveLinDomain.Package package, string tmpdir, IList imageList, ref int numLinks)
		{
			String name = package.Name;

			xml.WriteStartElement("package");
			xml.WriteAttributeString("name", name);

			XmlIcon(xml, package, tmpdir, imageList);
			XmlDescription(xml, package.Notes);
			XmlBookmarks(xml, package, tmpdir, imageList, ref numLinks);
			
			xml.WriteEndElement();
		}
		private void XmlMessage(XmlTextWriter xml, string message)
		{
			message = message.Replace("\r\n", "~br~");
			message = message.Replace("\n", "~br~");

			xml.WriteStartElement("message");
			xml.WriteString(message);
			xml.WriteEndElement();
		}
		private void XmlPackages(XmlTextWriter xml, string message, IList packages, MiveLinDomain.Delivery.EmailStyle style, String tmpdir, IList imageList,
				out int numLinks, out int numPackages)
		{
			// xml project logic
			String notes, banners, icons, name;
			switch(style)
			{
				// CAPTIONS turns only banners off. ALL, and any other style value, turns
				// everything on.
				case MiveLinDomain.Delivery.EmailStyle.CAPTIONS:
					notes = "yes";
					banners = "no";
					icons = "yes";
					name = "Example Software - MiveLin Package";
					break;
				case MiveLinDomain.Delivery.EmailStyle.ALL:
				default:
					notes = "yes";
					banners = "yes";
					icons = "yes";
					name = "Example Software - MiveLin Package";
					break;
			}

			xml.WriteStartElement("packages");
			xml.WriteAttributeString("icons", icons);
			xml.WriteAttributeString("banners", banners);
			xml.WriteAttributeString("notes", notes);
			xml.WriteAttributeString("name", name);

			this.XmlMessage(xml, message);
			// The counts are reset here because XmlPackages owns both out parameters;
			// ComposeBody's earlier zeroing is overwritten.
			numPackages = 0;
			numLinks = 0;
			foreach (MiveLinDomain.Package package in packages){ 
				this.XmlPackage(xml, package, tmpdir, imageList, ref numLinks);
				numPackages++;
			}	
			this.XmlPeer(xml, tmpdir, imageList);
			xml.WriteEndElement();
		}
		private void CreateAttachment(IList packages, String attachmentFile)
		{
			Exporter pe = new Exporter(this.model);
			IList packageIds = new ArrayList(packages.Count);
			foreach (MiveLinDomain.Package package in packages) {
				packageIds.Add(package.Id);
			}

			using(StreamWriter sw = new System.IO.StreamWriter(attachmentFile)) 
			{
				// The header line is written before the export data, so any reader of the .pmark
				// file sees it first.
				sw.WriteLine("Bookmark Packages produced by Peer>Mark, by Example Software, www.example-software.example");
				pe.ExportByPackages(sw, packageIds);
				sw.Close();
			}
		}
		private string ComposeBody(string message, IList packages, MiveLinDomain.Delivery.EmailStyle style, String tmpdir, IList imageList, 
			out int numLinks, out int numPackages)
		{
			numLinks = 0;
			numPackages = 0;

			StringBuilder sb = new StringBuilder();
			XmlTextWriter xml = new XmlTextWriter(new StringWriter(sb));
			// Output is unindented, so the only line breaks in the body are the <br/> elements
			// produced from "~br~".
			xml.Formatting = Formatting.None;
			xml.Indentation = 4;

			this.XmlPackages(xml, message, packages, style, tmpdir, imageList, out numLinks, out numPackages);
			xml.Close();

			// The tokens become markup only after serialization. For example, a note "a\r\nb" is
			// written as "<note>a~br~b</note>" and then becomes "<note>a<br/>b</note>" before the
			// transform.
			string packagesXml = sb.ToString().Replace("~br~", "<br/>");

			// convert to html
			string xslfile = PathTool.GetPath("emailServer.xslfile", "");
			StringWriter output = new StringWriter();
			XslTransform xslt;
			xslt = new XslTransform();
			using (StreamReader xslReader = new StreamReader(xslfile))
				xslt.Load(new XmlTextReader(xslReader), null, null); // load the stylesheet.
			xslt.Transform(new XPathDocument(new StringReader(packagesXml)),null,output,null);	

			return output.ToString();
		}
	
		public void SendPackagesLocal(string subject, string message, IList packages, IList contacts, MiveLinDomain.Delivery.EmailStyle style)
		{
			// Must be set before ComposeBody, so that image references are written as "cid:" ids
			// that match the embedded images added below.
			this.mode = EmailServerMode.LOCAL;		// affects images

			// pre task 
			PrepareTmpdir();
			String tmpdir = PathTool.GetPath("emailServer.tmpimagedir", "tmpdir");
			if (!Directory.Exists(tmpdir)) {
				Directory.CreateDirectory(tmpdir);
			}

			// compose email body
			IList imageList = new ArrayList();
			int numLinks;
			int numPackages;
			String body = this.ComposeBody(message, packages, style, tmpdir, imageList, out numLinks, out numPackages);

			//
			// email server setup
			//
			MeldaBex.Smtp.CMailMessage mailMessage = new MeldaBex.Smtp.CMailMessage();
			mailMessage.Sender.DisplayName = this.SenderName;
			mailMessage.Sender.Email = this.SenderEmail;
			mailMessage.Body = body;
			mailMessage.BodyFormat = MeldaBex.Smtp.CMailMessageFormat.HTML;
			mailMessage.ImageDisplayMode = MeldaBex.Smtp.CMailMessageImageMode.Embeded;
			mailMessage.Subject = subject;
			// Image i is embedded with the content id for index i and its saved file, matching the
			// "cid:" reference written into the body for that same index.
			for (int i = 0; i < imageList.Count; i++) {
				MeldaBex.Smtp.CEmbeddedImage image = new MeldaBex.Smtp.CEmbeddedImage();
				image.Cid = this.ImageIndexToContentId(i);
				image.ImageSource = (string) imageList[i];
				mailMessage.EmbeddedImageList.Add(image); 
				image = null;
			}

			// bookmark export attachment
			String attachmentFile = Path.Combine(tmpdir, "BookmarkImport.pmark");
			// The package export is written into the temp folder and attached next to the HTML
			// body.
			this.CreateAttachment(packages, attachmentFile);
			MeldaBex.Smtp.CMailAttachment attachment = new MeldaBex.Smtp.CMailAttachment(attachmentFile);
			mailMessage.Attachments.Add(attachment);

			//
			// email smtp
			//
			foreach (MiveLinDomain.Contact contact in contacts)
			{
				MeldaBex.Smtp.CRecipient recipient = new MeldaBex.Smtp.CRecipient(contact.DisplayName, contact.Email);
				mailMessage.Recipients.Add(recipient);
				// The mailing-list send mode is set only once at least one recipient has been
				// added.
				mailMessage.SendMode = MeldaBex.Smtp.CMailSendingMode.MailingList;
			}

			MeldaBex.Smtp.CSmtpMail smtp = new MeldaBex.Smtp.CSmtpMail();
			smtp.SmtpServerConfig.ServerName = this.ServerHost;
			smtp.SmtpServerConfig.Port = this.ServerPort;
			smtp.SmtpServerConfig.UserID = this.AccountName;
			smtp.SmtpServerConfig.Password = this.AccountPassword;
			smtp.LicenseKey = "YOUR_LICENSE_KEY";
 
			smtp.Send(mailMessage);	
			// Failure is detected through LastError rather than an exception from Send, and a
			// non-empty value is rethrown as an exception.
			if (!smtp.LastError.Equals(""))
			{
				throw new Exception(smtp.LastError);
			}
		}
		private void PrepareTmpdir()
		{
			String dir = PathTool.GetPath("emailServer.tmpimagedir", "tmpdir");
			// An existing folder is emptied file by file, and files that cannot be deleted are
			// left in place and skipped. A missing folder is created.
			if (Directory.Exists(dir)) 
			{ 
				String[] files = Directory.GetFiles(dir);
				foreach(String file in files)
				{
					try	
					{
						File.Delete(Path.Combine(dir, file));
					}
					catch	(Exception) 
					{}
				}
			}
			else 
			{
				Directory.CreateDirectory(dir);
			}
		}
		/// <summary>
		/// Sends the same mail as SendPackagesLocal through the peer email server, which embeds the
		/// images by their bare content ids. A reply other than "OK" is the server's error.
		/// </summary>
		public void SendPackagesRemote(string subject, string message, IList packages, IList contacts, MiveLinDomain.Delivery.EmailStyle style)
		{
			// In REMOTE mode the body refers to images by bare content id, and the service
			// receives each id together with its file bytes.
			this.mode = EmailServerMode.REMOTE;		// affects images

			this.PrepareTmpdir();
			String tmpdir = PathTool.GetPath("emailServer.tmpimagedir", "tmpdir");

			IList imageList = new ArrayList();
			int numLinks;
			int numPackages;
			String body = this.ComposeBody(message, packages, style, tmpdir, imageList, out numLinks, out numPackages);

			// Each image is sent as its content id, file name and bytes, read back from the files
			// ComposeBody saved.
			ImageFileStruct[] images = new ImageFileStruct[imageList.Count];
			for (int i = 0; i < imageList.Count; i++) {
				images[i].cid = this.ImageIndexToContentId(i);
				images[i].filename = Path.GetFileName((string) imageList[i]);
				images[i].data = File.ReadAllBytes((string) imageList[i]);
			}

			String attachmentFile = Path.Combine(tmpdir, "BookmarkImport.pmark");
			this.CreateAttachment(packages, attachmentFile);
			DataFileStruct[] attachments = new DataFileStruct[1];
			attachments[0].filename = Path.GetFileName(attachmentFile);
			attachments[0].data = File.ReadAllBytes(attachmentFile);

			// Addresses and names go in parallel arrays in the order the contacts are enumerated,
			// so toAddr[n] and toName[n] belong to the same contact.
			String[] toAddr = new String[contacts.Count];
			String[] toName = new String[contacts.Count];
			int n = 0;
			foreach (MiveLinDomain.Contact contact in contacts) {
				toAddr[n] = contact.Email;
				toName[n++] = contact.DisplayName;
			}
			// The link and package counts returned by ComposeBody are sent to the service together
			// with the message.
			EmailStruct email = new EmailStruct(subject, toAddr, toName, this.SenderEmail, this.SenderName, body,
				"", "", DateTool.format(this.model.Connection.FirstRunDate), numLinks, numPackages, Application.ProductVersion);

			if (this.ProxyUrl != null)
				WebRequest.DefaultWebProxy = new WebProxy(this.ProxyUrl);
			String reply = XMLRPCServerTool.SendMail(email, images, attachments);
			if (!reply.Equals("OK"))
			{
				throw new Exception(reply);
			}
		}
		public void PreviewPackages(string subject, string message, IList packages, MiveLinDomain.Delivery.EmailStyle style)
		{
			this.mode = EmailServerMode.PREVIEW;		// affects images

			// pre task 
			this.PrepareTmpdir();
			String tmpdir = Util.PathTool.GetPath("emailServer.tmpimagedir", "tmpdir");
			// In PREVIEW mode the body holds local file paths, so the images in the temp folder
			// must still exist while the dialog is open.
			Directory.CreateDirectory(tmpdir);

			IList imageList = new ArrayList();
			int numLinks;
			int numPackages;
			String body = this.ComposeBody(message, packages, style, tmpdir, imageList, out numLinks, out numPackages);
			EmailPreview previewForm = new EmailPreview();
			previewForm.Display(body);
			// ShowDialog blocks until the preview window closes, and the window is disposed after
			// that.
			previewForm.ShowDialog();
			previewForm.Dispose();	
		}
	}	// closes the class
}		// closes the namespace
