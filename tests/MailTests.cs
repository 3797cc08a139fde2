/*
 * Tests mailing bookmark packages: a preview window, one mail per contact sent straight to a local
 * SMTP server, and one mail for all contacts sent through a separate relay process reached as the
 * HTTP proxy. TwoPackages gives every test the same data: notes with both line-ending styles,
 * three ratings and one banner image. Parts cuts a printed mail into its leaf MIME parts.
 * AssertPackagesMail then checks that each cid in the HTML names an image part and that the
 * attachment imports into an empty database. Tests that touch the process-wide default web proxy
 * put it back in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Client;
using MiveLinDomain;
using MiveLinDomain.Database;
using Util;
using Xunit;
using static PeerMark.Tests.DatabaseTests;

namespace PeerMark.Tests
{
	/// <summary>
	/// Packages mailed by Client.EmailServer: previewed, sent through the user's SMTP server (Debian's
	/// aiosmtpd), and through the vendor server stand-in (stubs/MailServer) reached as the HTTP proxy.
	/// </summary>
	public class MailTests
	{
		/// <summary>The vendor server stand-in as the README starts it, relaying to 127.0.0.1:smtpPort.</summary>
		sealed class MailServer : IDisposable
		{
			readonly Process process;
			/// <summary>
			/// Filled from OutputDataReceived, which runs on a worker thread, while Logged reads it
			/// from the test thread, so both sides lock on the builder.
			/// </summary>
			readonly StringBuilder output = new StringBuilder();
			/// <summary>
			/// Picked before the process starts because it is passed to it as the listening port.
			/// </summary>
			public readonly int Port = SmtpTests.FreePort();

			public MailServer(int smtpPort)
			{
				string exe = Path.Combine(TestEnv.OutputDir, "..", "stubs", "MailServer", "bin", "MailServer.exe");
				// Arguments are the listening port, then the host:port the process relays mail to.
				ProcessStartInfo psi = new ProcessStartInfo("mono", exe + " " + Port + " 127.0.0.1:" + smtpPort);
				psi.UseShellExecute = false;
				psi.RedirectStandardOutput = true;
				process = Process.Start(psi);
				// The handler is attached before BeginOutputReadLine so that no early line, such
				// as the "listening" one, arrives before anyone collects it.
				process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
				process.BeginOutputReadLine();
				// Blocks until the child reports it listens, so callers can connect at once; fails
				// the test if SmtpTests.Wait gives up first.
				Assert.True(Logged("listening"));
			}

			/// <summary>
			/// Polls through SmtpTests.Wait until the collected output contains text, returning
			/// false if it never does.
			/// </summary>
			public bool Logged(string text) { return SmtpTests.Wait(() => { lock (output) return output.ToString().Contains(text); }); }

			/// <summary>
			/// Kills the child, then waits at most five seconds for it to exit.
			/// </summary>
			public void Dispose() { process.Kill(); process.WaitForExit(5000); }
		}

		/// <summary>Two packages: "Reading" (a bookmark with a banner image and a two-line note, and one
		/// without), "Music" (one bookmark).</summary>
		static IList TwoPackages(Connection c)
		{
			Package reading = AddPackage(c, "Reading"), music = AddPackage(c, "Music");
			Doc a = AddDoc(c, "http://a.example/", 3, 1, DateTime.Now), b = AddDoc(c, "http://b.example/", 5, 1, DateTime.Now);
			// One transaction covers the note updates, the banner and the three package
			// memberships.
			c.beginTransaction();
			reading.Notes = "first line\nsecond line";
			PackagePeerBase.Update(c, reading);
			// Uses "\r\n" where the package note uses "\n", so both line-ending styles must come
			// out as <br> in the preview.
			a.Note = "note one\r\nnote two";
			DocPeerBase.Update(c, a);
			// A blank 300×60 bitmap; it is the only banner, which is why AssertPackagesMail counts
			// exactly one.
			DocPeerBase.UpdateImage(c, a.Id, new Bitmap(300, 60));
			PackageListPeer.AppendDocToPackage(c, reading, a);
			PackageListPeer.AppendDocToPackage(c, reading, b);
			PackageListPeer.AppendDocToPackage(c, music, AddDoc(c, "http://c.example/", 1, 1, DateTime.Now));
			c.commit();
			// Returned as an ArrayList because the EmailServer send and preview methods take an
			// IList.
			return new ArrayList { reading, music };
		}

		static EmailServer Sender(Model model)
		{
			EmailServer server = new EmailServer(model);
			server.SenderName = "Sam Sender";
			server.SenderEmail = "sam@example.org";
			return server;
		}

		static IList Contacts(params string[] names)
		{
			return names.Select(n => new Contact { DisplayName = n, Email = n.ToLower() + "@example.org" }).ToList();
		}

		/// <summary>The leaf parts of a printed mail: headers, and content with base64 undone.</summary>
		static List<KeyValuePair<string, byte[]>> Parts(string mail)
		{
			List<KeyValuePair<string, byte[]>> parts = new List<KeyValuePair<string, byte[]>>();
			// Splits on every line that starts with "--", which covers MIME boundary lines, and
			// trims the newline left at each chunk's start.
			foreach (string chunk in Regex.Split(mail, "^--.*$\n?", RegexOptions.Multiline).Select(c => c.TrimStart('\n')))
			{
				// Headers end at the first blank line; this assumes the printed mail uses bare
				// "\n" line endings.
				int gap = chunk.IndexOf("\n\n");
				// Skips chunks with no blank line, chunks that don't open with a Content- header
				// (such as the top-level mail headers), and multipart containers, so only leaf
				// parts remain.
				if (gap < 0 || !chunk.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) || chunk.Substring(0, gap).Contains("multipart/"))
					continue;
				string head = chunk.Substring(0, gap), body = chunk.Substring(gap + 2);
				// Base64 lines are wrapped, so all whitespace is stripped before decoding; other
				// bodies are kept as their UTF-8 bytes.
				parts.Add(new KeyValuePair<string, byte[]>(head, head.Contains("base64")
					? Convert.FromBase64String(Regex.Replace(body, "\\s", "")) : Encoding.UTF8.GetBytes(body)));
			}
			return parts;
		}

		/// <summary>The mail of TwoPackages: each cid of the HTML body names an image part, and the
		/// attachment imports both packages into a fresh database.</summary>
		static void AssertPackagesMail(string mail)
		{
			List<KeyValuePair<string, byte[]>> parts = Parts(mail);
			string html = Encoding.UTF8.GetString(parts.First(p => p.Key.Contains("text/html")).Value);
			Assert.Contains("<a href=\"http://b.example/\">n http://b.example/</a>", html);
			// Distinct makes an image that is referenced more than once count only once.
			string[] cids = Regex.Matches(html, "src=\"cid:([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToArray();
			// Logo, the ratings 3, 5 and 1, and the one banner.
			Assert.Equal(5, cids.Length);
			foreach (string cid in cids)
				Assert.Contains(parts, p => p.Key.ToLower().Contains("content-id: <" + cid + ">") && p.Key.Contains("image/"));

			// Single also fails if there is more than one attachment with that name.
			byte[] attachment = parts.Single(p => p.Key.Contains("BookmarkImport.pmark")).Value;
			Model fresh = TestEnv.NewModel();
			new Importer(fresh).Import(new StreamReader(new MemoryStream(attachment)));
			// Sorted because the listing order of the import is not what is being checked.
			Assert.Equal(new[] { "Music", "Reading" }, PackagePeerBase.List(fresh.Connection, "").Cast<Package>().Select(p => p.Name).OrderBy(n => n));
			// Bookmarks a and b from Reading plus c from Music.
			Assert.Equal(3, DocPeerBase.List(fresh.Connection, "").Count);
		}

		[Fact]
		public void PreviewShowsThePackagesWithImagesFromDisk()
		{
			Model model = TestEnv.NewModel();
			IList packages = TwoPackages(model.Connection);
			string shown = null;
			Stopwatch watch = Stopwatch.StartNew();
			// A Windows Forms timer ticks on the UI thread, so it keeps running while
			// PreviewPackages sits in the preview's modal loop; closing the form there lets that
			// call return.
			Timer timer = new Timer { Interval = 50 };
			timer.Tick += delegate
			{
				Form preview = Application.OpenForms.OfType<EmailPreview>().FirstOrDefault();
				TextBox view = preview == null ? null : Descendants(preview).OfType<TextBox>().FirstOrDefault();
				// && binds tighter than ||: it closes once the text box has text, or after 10 s if
				// a preview form is open at all.
				if (view != null && view.Text.Length > 0 || watch.ElapsedMilliseconds > 10000 && preview != null)
				{
					// An empty string, not null, so a preview without a text box fails the later
					// Assert.Contains.
					shown = view == null ? "" : view.Text;
					preview.Close();
				}
			};
			timer.Start();
			try { Sender(model).PreviewPackages("Links", "Hello\nthere", packages, Delivery.EmailStyle.ALL); }
			finally { timer.Dispose(); }

			// Bookmarks appear in rating order, so b (5 stars) comes before a (3 stars), and the
			// notes' line breaks read as spaces.
			Assert.Contains("Hello there Reading first line second line 5 stars n http://b.example/ http://b.example/ 3 stars n http://a.example/ http://a.example/ note one note two Music", shown);
			// The preview writes preview.html into the temporary image directory, and its src
			// attributes are file paths.
			string html = File.ReadAllText(Path.Combine(PathTool.GetPath("emailServer.tmpimagedir", ""), "preview.html"));
			Assert.Contains("note one<br>note two", html);
			string[] images = Regex.Matches(html, "src=\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToArray();
			Assert.All(images, f => Assert.True(File.Exists(f), f));
			// Only ratings 1, 3 and 5 exist in TwoPackages, so no rating2 or rating4 image is
			// written.
			Assert.Equal(new[] { "peer_logo_64px.gif", "rating1.gif", "rating3.gif", "rating5.gif" },
				images.Select(Path.GetFileName).Where(f => f.EndsWith(".gif")).OrderBy(f => f));
			// The single banner is stored as the one JPEG file.
			Assert.Single(images, f => f.EndsWith(".jpeg"));
		}

		static IEnumerable<Control> Descendants(Control c)
		{
			// Depth-first, each control before its own children.
			return c.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));
		}

		[Fact]
		public void LocalSendMailsEachRecipientImagesAndImportableAttachment()
		{
			Model model = TestEnv.NewModel();
			EmailServer server = Sender(model);
			using (SmtpTests.Aiosmtpd smtp = new SmtpTests.Aiosmtpd())
			{
				server.ServerHost = "127.0.0.1";
				server.ServerPort = smtp.Port;
				// The local send mails each contact separately, so two mails are awaited.
				server.SendPackagesLocal("Links", "Hello", TwoPackages(model.Connection), Contacts("Ann", "Bob"), Delivery.EmailStyle.ALL);

				string[] mails = smtp.Mails(2);
				Assert.Contains("To: Ann<ann@example.org>", mails[0]);
				Assert.Contains("To: Bob<bob@example.org>", mails[1]);
				// Checking the second mail shows the package content is not only in the first.
				AssertPackagesMail(mails[1]);
			}
		}

		[Fact]
		public void RemoteSendGoesThroughTheVendorServerAsProxy()
		{
			// The default proxy is process-wide, so it is saved here and restored in finally for
			// later tests.
			IWebProxy proxy = WebRequest.DefaultWebProxy;
			Model model = TestEnv.NewModel();
			EmailServer sender = Sender(model);
			IList packages = TwoPackages(model.Connection);
			try
			{
				using (SmtpTests.Aiosmtpd smtp = new SmtpTests.Aiosmtpd())
				using (MailServer server = new MailServer(smtp.Port))
				{
					sender.ProxyAddress = "127.0.0.1";
					sender.ProxyPortNumber = server.Port;
					// The remote send makes a single mail that lists both contacts, so only one
					// mail is awaited.
					sender.SendPackagesRemote("Links", "Hello", packages, Contacts("Ann", "Bob"), Delivery.EmailStyle.ALL);
					string mail = smtp.Mails(1)[0];
					Assert.Contains("Subject: Links", mail);
					// The quotes around each display name are optional so either header form
					// passes.
					Assert.Matches("To: \"?Ann\"? <ann@example.org>, \"?Bob\"? <bob@example.org>", mail);
					AssertPackagesMail(mail);

					// Markup characters and non-ASCII text must survive the XML-RPC round trip
					// through the proxy.
					Assert.Equal("Hello <there> & ünï", XMLRPCServerTool.Echo("Hello <there> & ünï"));
					XMLRPCServerTool.CheckUpdate(new CheckUpdateQueryStruct());
					// The relay process logs each method it is asked for, which shows the call
					// passed through it.
					Assert.True(server.Logged("mivelin.checkUpdate"));

					// With the SMTP server gone, the stand-in answers a fault carrying SmtpClient's message.
					smtp.Dispose();
					// Assert.Throws needs the exact type Exception, not a subclass.
					Exception e = Assert.Throws<Exception>(() => sender.SendPackagesRemote("Links", "", packages, Contacts("Ann"), Delivery.EmailStyle.CAPTIONS));
					Assert.Equal("Message could not be sent.", e.Message);
				}
				// No server: the default answer.
				Assert.Equal(new CheckUpdateResponseStruct(), XMLRPCServerTool.CheckUpdate(new CheckUpdateQueryStruct()));
			}
			finally { WebRequest.DefaultWebProxy = proxy; }
		}

		[Fact]
		public void WaiterKeepsTheErrorOfAFailedSendAndClearsItAfterAGoodOne()
		{
			Model model = TestEnv.NewModel();
			EmailServer server = Sender(model);
			// Turns off the vendor server so the host and port below are used.
			server.UsePeerEmailServer = false;
			server.ServerHost = "127.0.0.1";
			// A free port with nothing listening, so the first send fails.
			server.ServerPort = SmtpTests.FreePort();
			EmailServerWaiter waiter = new EmailServerWaiter(server, "Links", "", TwoPackages(model.Connection), Contacts("Ann"), Delivery.EmailStyle.ALL);
			// The failure is recorded in ErrorMessage, not thrown, so the test goes on.
			waiter.SendPackages();
			Assert.NotNull(waiter.ErrorMessage);

			using (SmtpTests.Aiosmtpd smtp = new SmtpTests.Aiosmtpd())
			{
				server.ServerPort = smtp.Port;
				// The same waiter is reused: a good send must clear the earlier error.
				waiter.SendPackages();
				Assert.Null(waiter.ErrorMessage);
				// Waits for the mail to arrive before the server is disposed.
				smtp.Mails(1);
			}
		}

		[Fact]
		public void SettingsAreStoredWithThePasswordEncrypted()
		{
			Model model = TestEnv.NewModel();
			EmailServer server = new EmailServer(model);
			// Sender name and address are enough while the vendor server is used; once it is off,
			// a host is needed too.
			Assert.False(server.Configured);
			server.SenderName = "Sam";
			server.SenderEmail = "sam@example.org";
			Assert.True(server.Configured);
			server.UsePeerEmailServer = false;
			Assert.False(server.Configured);
			server.ServerHost = "smtp.example.org";
			// A new instance reads the stored settings, which shows each setter saves at once.
			Assert.True(new EmailServer(model).Configured);

			Assert.Equal("", server.AccountPassword);
			server.AccountPassword = "secret";
			// The stored property differs from the plain password, yet a fresh instance reads it
			// back as "secret".
			Assert.NotEqual("secret", PropertyPeer.GetString(model.Connection, "email.server.account.password", ""));
			Assert.Equal("secret", new EmailServer(model).AccountPassword);

			Assert.Null(server.ProxyUrl);
			server.ProxyAddress = "HTTP://Proxy.example.org";
			server.ProxyPortNumber = 3128;
			// The scheme is lower-cased, the host keeps its case, and the port is appended.
			Assert.Equal("http://Proxy.example.org:3128", new EmailServer(model).ProxyUrl);
		}
	}
}
