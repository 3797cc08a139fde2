/*
 * Sends mail through CSmtpMail and checks what an SMTP server received. Most tests start a Python
 * aiosmtpd process on a free loopback port. Its standard output carries each received message
 * followed by END MESSAGE, and its debug log carries the envelope sender and recipients. Mails and
 * Logged poll those buffers through Wait. Send points a CSmtpMail at the port and sends, and tests
 * then read LastError rather than catching exceptions. ScriptedServer takes the real server's
 * place where a refused login or a refusing greeting is needed, and records each line the client
 * sends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MeldaBex.Smtp;
using Xunit;

namespace PeerMark.Tests
{
	/// <summary>
	/// MeldaBex.Smtp against Debian's aiosmtpd on 127.0.0.1 (its log shows the envelope, its output
	/// each mail), or against a scripted listener where a special answer is needed.
	/// </summary>
	public class SmtpTests
	{
		/// <summary>
		/// Expected text that follows each body in the received mail after a blank line, as the
		/// body assertions below require.
		/// </summary>
		const string Unlicensed = "This email is sent through an unlicensed copy of MeldaBex Smtp.";

		/// <summary>
		/// Owns one aiosmtpd child process for the length of a test; tests wrap it in using so
		/// Dispose kills the process.
		/// </summary>
		internal sealed class Aiosmtpd : IDisposable
		{
			readonly Process process;
			/// <summary>
			/// Both builders are filled from the process's reader threads, so every append and
			/// every read locks the builder itself; output gets the printed mails, log the lines
			/// from standard error.
			/// </summary>
			readonly StringBuilder output = new StringBuilder(), log = new StringBuilder();
			/// <summary>
			/// Chosen before the process starts and passed on its command line; the constructor
			/// then waits until a connection to it succeeds.
			/// </summary>
			public readonly int Port = FreePort();

			public Aiosmtpd(string options = "")
			{
				// -u keeps Python's output unbuffered so lines reach the handlers as they are
				// printed, -l sets the listening address and port, and options adds per-test
				// switches such as "-s 200".
				ProcessStartInfo psi = new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -d -l 127.0.0.1:" + Port + " " + options);
				psi.UseShellExecute = false;
				psi.RedirectStandardOutput = psi.RedirectStandardError = true;
				process = Process.Start(psi);
				process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
				process.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				// Blocks until the port accepts a connection or Wait's 10-second limit passes; the
				// result is not checked, so a server that never comes up shows only later, as a
				// failed send or a mail that never arrives.
				Wait(() => { try { new TcpClient("127.0.0.1", Port).Close(); return true; } catch (SocketException) { return false; } });
			}

			/// <summary>
			/// Polls the log for up to 10 seconds, because the envelope may be logged after the
			/// client has already returned; false if the text never appears.
			/// </summary>
			public bool Logged(string text) { return Wait(() => { lock (log) return log.ToString().Contains(text); }); }

			/// <summary>The printed mails, once count of them have arrived.</summary>
			public string[] Mails(int count)
			{
				// Splitting on the marker gives one more part than there are mails: two mails give
				// "m1", "m2" and the trailing rest, so count mails have arrived once Length
				// exceeds count. Carriage returns are dropped so expected texts can use bare \n.
				Func<string[]> mails = () => { lock (output) return output.ToString().Replace("\r", "").Split(new[] { "END MESSAGE" }, StringSplitOptions.None); };
				Wait(() => mails().Length > count);
				string[] parts = mails();
				// Fails the test both when too few mails came within the wait and when more came
				// than expected.
				Assert.Equal(count + 1, parts.Length);
				return parts;
			}

			/// <summary>
			/// WaitForExit is bounded so a process that outlives the kill cannot hang the test.
			/// </summary>
			public void Dispose() { if (!process.HasExited) process.Kill(); process.WaitForExit(5000); }
		}

		/// <summary>Greets one client, then answers each line it sends with answer(line) (null closes).</summary>
		sealed class ScriptedServer
		{
			/// <summary>
			/// Port 0 lets the system pick a free port, which Port reads back once the listener has
			/// started.
			/// </summary>
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			public readonly List<string> Lines = new List<string>();
			public readonly Thread Thread;
			public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

			public ScriptedServer(string greeting, Func<string, string> answer)
			{
				listener.Start();
				// A single thread serves exactly one client and then stops the listener, so a
				// second connection attempt is not served.
				Thread = new Thread(() =>
				{
					using (TcpClient client = listener.AcceptTcpClient())
					try
					{
						// Bounds each ReadLine, so a client that goes quiet ends the loop through
						// the IOException catch after 10 seconds.
						client.ReceiveTimeout = 10000;
						StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);
						// Sends the greeting, then alternates reading a line, recording it and
						// sending answer(line). A null answer ends the loop and closes the
						// connection; with line => null the client gets only the greeting and is
						// dropped after its first line.
						for (string reply = greeting, line; reply != null; reply = answer(line))
						{
							byte[] b = Encoding.ASCII.GetBytes(reply + "\r\n");
							client.GetStream().Write(b, 0, b.Length);
							if ((line = reader.ReadLine()) == null)
								break;
							// Written on the server thread; the test that reads Lines joins the
							// thread first, so the list is complete.
							Lines.Add(line);
						}
					}
					catch (IOException) { }
					listener.Stop();
				});
				// Background, so a thread still blocked in AcceptTcpClient does not keep the test
				// process alive.
				Thread.IsBackground = true;
				Thread.Start();
			}
		}

		/// <summary>
		/// Binds port 0 to learn an unused loopback port and releases it at once, so nothing is
		/// listening there when the caller uses it.
		/// </summary>
		internal static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// Checks done every 50 ms and gives up once more than 10 seconds have passed. It returns
		/// false rather than throwing, so each caller decides whether a timeout fails the test.
		/// </summary>
		internal static bool Wait(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done())
			{
				if (watch.ElapsedMilliseconds > 10000)
					return false;
				Thread.Sleep(50);
			}
			return true;
		}

		/// <summary>
		/// Reuses smtp when one is given, so a test can send several messages on one instance;
		/// every server setting is reset on each call. A null user means no login, and a non-null
		/// user makes the client log in with the fixed password. Failures show up in LastError,
		/// which is empty on success.
		/// </summary>
		static CSmtpMail Send(int port, CMailMessage message, string user = null, CSmtpMail smtp = null)
		{
			smtp = smtp ?? new CSmtpMail();
			smtp.SmtpServerConfig.ServerName = "127.0.0.1";
			smtp.SmtpServerConfig.Port = port;
			smtp.SmtpServerConfig.Timeout = 10;
			smtp.SmtpServerConfig.UserID = user;
			smtp.SmtpServerConfig.Password = "secret";
			// Not a valid key: the licence check keeps the tag line.
			smtp.LicenseKey = "YOUR_LICENSE_KEY";
			smtp.Send(message);
			return smtp;
		}

		/// <summary>
		/// Fixed sender and subject; passing no recipients leaves Recipients empty, for tests that
		/// take recipients from a data source instead.
		/// </summary>
		static CMailMessage NewMessage(string body, params CRecipient[] recipients)
		{
			CMailMessage message = new CMailMessage();
			message.Sender.DisplayName = "Sam Sender";
			message.Sender.Email = "sam@example.org";
			message.Subject = "Hello there";
			message.Body = body;
			message.Recipients.AddRange(recipients);
			return message;
		}

		/// <summary>
		/// A fresh folder per call lets the file keep exactly the given name, which the mail shows
		/// as the attachment's file name and from which an image's type follows.
		/// </summary>
		static string TempFile(string name, string text)
		{
			string file = Path.Combine(Path.GetTempPath(), "smtptest-" + Guid.NewGuid().ToString("N"), name);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
			return file;
		}

		/// <summary>
		/// Expected MIME part of an embedded image as the received mail prints it, with bare \n
		/// line ends; these short payloads fit on one base64 line.
		/// </summary>
		static string ImagePart(string type, string cid, string bytes)
		{
			return "Content-Type: image/" + type + "\nContent-Transfer-Encoding: base64\nContent-ID: <" + cid + ">\n\n"
				+ Convert.ToBase64String(Encoding.ASCII.GetBytes(bytes)) + "\n";
		}

		[Fact]
		public void PlainTextMailReachesEveryRecipient()
		{
			using (Aiosmtpd server = new Aiosmtpd())
			{
				CSmtpMail smtp = Send(server.Port, NewMessage("Some plain words.", new CRecipient("Ann", "ann@example.org"),
					new CRecipient("Bob", "bob@example.org", CRecipientType.CC), new CRecipient("hidden@example.org", CRecipientType.BCC)));

				// An empty LastError marks success.
				Assert.Equal("", smtp.LastError);
				string mail = server.Mails(1)[0];
				// Envelope addresses come from the server log. The BCC address must reach the
				// envelope yet stay out of the headers, as checked below.
				foreach (string address in new[] { "sender: sam@", "recip: ann@", "recip: bob@", "recip: hidden@" })
					Assert.True(server.Logged(address + "example.org"), address);
				// Header order is From, To, Cc, Subject, each display name followed directly by
				// the address in angle brackets.
				Assert.Contains("From: Sam Sender<sam@example.org>\nTo: Ann<ann@example.org>\nCc: Bob<bob@example.org>\nSubject: Hello there\n", mail);
				Assert.DoesNotContain("hidden@", mail);
				Assert.Contains("Content-Type: text/plain; charset=us-ascii\n\nSome plain words.\n\n" + Unlicensed, mail);
			}
		}

		[Fact]
		public void HtmlMailCarriesListedImagesAndAttachment()
		{
			// As EmailServer.SendPackagesLocal sends: its own cids in the body and in the list.
			CMailMessage message = NewMessage("<img src=\"cid:img0@x.example\"><img src=\"cid:img1@x.example\">", new CRecipient("Ann", "ann@example.org"));
			message.BodyFormat = CMailMessageFormat.HTML;
			message.ImageDisplayMode = CMailMessageImageMode.Embeded;
			foreach (string name in new[] { "logo.gif", "img1.jpeg" })
			{
				CEmbeddedImage image = new CEmbeddedImage();
				image.Cid = "img" + message.EmbeddedImageList.Count + "@x.example";
				image.ImageSource = TempFile(name, "bytes of " + name);
				message.EmbeddedImageList.Add(image);
			}
			message.Attachments.Add(new CMailAttachment(TempFile("BookmarkImport.pmark", "<packages/>")));
			using (Aiosmtpd server = new Aiosmtpd())
			{
				Assert.Equal("", Send(server.Port, message).LastError);
				string mail = server.Mails(1)[0];
				Assert.Contains("Content-Type: text/html; charset=us-ascii\n\n<img src=\"cid:img0@x.example\"><img src=\"cid:img1@x.example\">\n\n" + Unlicensed, mail);
				// The part type comes from the file extension: logo.gif gives image/gif and
				// img1.jpeg gives image/jpeg.
				Assert.Contains(ImagePart("gif", "img0@x.example", "bytes of logo.gif"), mail);
				Assert.Contains(ImagePart("jpeg", "img1@x.example", "bytes of img1.jpeg"), mail);
				// The attachment keeps its file name, and its content is checked as base64.
				Assert.Contains("Content-Disposition: attachment; filename=\"BookmarkImport.pmark\"\n\n"
					+ Convert.ToBase64String(Encoding.ASCII.GetBytes("<packages/>")), mail);
			}
		}

		[Fact]
		public void BodyFromFileGetsItsImagesEmbeddedUnderNumberedCids()
		{
			string gif = TempFile("a.gif", "first"), jpg = TempFile("b.jpg", "second");
			CMailMessage message = NewMessage(null, new CRecipient("Ann", "ann@example.org"));
			// The gif is referenced twice in double quotes and the jpg once in single quotes with
			// an attribute after it; c.png is relative and names no file.
			message.BodySource = TempFile("page.html", "<img src=\"" + gif + "\"><img src='" + jpg + "' alt=b><img src=\"" + gif + "\"><img src=\"c.png\">");
			message.BodyFormat = CMailMessageFormat.HTML;
			message.ImageDisplayMode = CMailMessageImageMode.Embeded;
			using (Aiosmtpd server = new Aiosmtpd())
			{
				Assert.Equal("", Send(server.Port, message).LastError);
				string mail = server.Mails(1)[0];
				// Each distinct file takes the next img number in order of first use, so the
				// repeated gif reuses img0. Quote style and the trailing attribute are kept, and
				// c.png is left as written.
				Assert.Contains("<img src=\"cid:img0\"><img src='cid:img1' alt=b><img src=\"cid:img0\"><img src=\"c.png\">", mail);
				Assert.Contains(ImagePart("gif", "img0", "first"), mail);
				Assert.Contains(ImagePart("jpeg", "img1", "second"), mail);
				// No third Content-ID is made for c.png.
				Assert.DoesNotContain("<img2>", mail);
			}
		}

		[Fact]
		public void MailingListSendsOneMailPerRowOfTheDataTable()
		{
			DataTable table = new DataTable();
			table.Columns.Add("name");
			table.Columns.Add("mail");
			table.Rows.Add("Ann", "ann@example.org");
			table.Rows.Add("Bob", "bob@example.org");
			CMailMessage message = NewMessage("Same words for all.");
			// One mail per table row, each addressed only to that row's display name and address,
			// taken from the fields named below.
			message.SendMode = CMailSendingMode.MailingList;
			message.RecipientDataSource = table;
			message.RecipientDisplayNameField = "name";
			message.RecipientEmailField = "mail";
			using (Aiosmtpd server = new Aiosmtpd())
			{
				Assert.Equal("", Send(server.Port, message).LastError);
				// Mails arrive in row order: the first table row, then the second.
				string[] mails = server.Mails(2);
				Assert.Contains("To: Ann<ann@example.org>", mails[0]);
				Assert.DoesNotContain("bob@", mails[0]);
				Assert.Contains("To: Bob<bob@example.org>", mails[1]);
				Assert.DoesNotContain("ann@", mails[1]);
				// The shared body appears in each mail; it is checked here on the second.
				Assert.Contains("Same words for all.\n\n" + Unlicensed, mails[1]);
			}
		}

		[Fact]
		public void ASecondSendOnOneInstanceCarriesOnlyItsOwnHeadersAndRows()
		{
			DataTable table = new DataTable();
			table.Columns.Add("name");
			table.Columns.Add("mail");
			table.Rows.Add("Ann", "ann@example.org");
			CSmtpMail smtp = new CSmtpMail();
			using (Aiosmtpd server = new Aiosmtpd())
			{
				// Two normal sends with a CC recipient on the same instance, then three sends that
				// take their recipients from a data source.
				for (int i = 0; i < 2; i++)
					Assert.Equal("", Send(server.Port, NewMessage("Cc " + i, new CRecipient("Bob", "bob@example.org", CRecipientType.CC)), null, smtp).LastError);
				// The table itself, then a data reader over it, twice.
				for (int i = 0; i < 3; i++)
				{
					CMailMessage message = NewMessage("Rows " + i);
					// i == 0 passes the DataTable itself, and 1 and 2 each pass a fresh data
					// reader over the same row.
					message.RecipientDataSource = i == 0 ? (object)table : table.CreateDataReader();
					message.RecipientDisplayNameField = "name";
					message.RecipientEmailField = "mail";
					Assert.Equal("", Send(server.Port, message, null, smtp).LastError);
				}
				// mails[1] is the second CC send, whose headers must hold the Cc line and no To
				// left over; mails[4] is the last data-reader send, with exactly one To.
				string[] mails = server.Mails(5);
				Assert.Contains("From: Sam Sender<sam@example.org>\nCc: Bob<bob@example.org>\nSubject: Hello there\n", mails[1]);
				Assert.Contains("From: Sam Sender<sam@example.org>\nTo: Ann<ann@example.org>\nSubject: Hello there\n", mails[4]);
				// The sends must leave the caller's table unchanged: still two columns and one
				// row.
				Assert.Equal(2, table.Columns.Count);
				Assert.Equal(1, table.Rows.Count);
			}
		}

		[Fact]
		public void HeadersAreDatedInRfc2822FormAndEndBeforeTheMimePreamble()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// Under a German culture, a date formatted with the current culture would carry German
			// day and month names; the pattern below accepts only English abbreviations and a
			// numeric offset. The culture is restored in finally.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				using (Aiosmtpd server = new Aiosmtpd())
				{
					Assert.Equal("", Send(server.Port, NewMessage("Some words.", new CRecipient("Ann", "ann@example.org"))).LastError);
					string mail = server.Mails(1)[0];
					Assert.Matches("\nDate: (Mon|Tue|Wed|Thu|Fri|Sat|Sun), \\d\\d (Jan|Feb|Mar|Apr|May|Jun|Jul|Aug|Sep|Oct|Nov|Dec) \\d{4} \\d\\d:\\d\\d:\\d\\d [+-]\\d{4}\n", mail);
					// X-Peer must come directly after the 7bit transfer encoding line.
					Assert.Contains("Content-Transfer-Encoding: 7bit\nX-Peer: ", mail);
				}
			}
			finally { CultureInfo.CurrentCulture = culture; }
		}

		[Fact]
		public void BodyLinesStartingWithADotArriveWholeAndAnEmbeddedStylesheetDecodes()
		{
			// Its decoded text must match exactly once the quoted-printable part is decoded below.
			string css = "p.note { color: red; }\n.wide { width: 100%; }\na[href=\"x\"] { background-image: none; }\n.last { margin: 0; }\n";
			foreach (CMailSendingMode mode in new[] { CMailSendingMode.Normal, CMailSendingMode.MailingList })
			{
				CMailMessage message = NewMessage(null, new CRecipient("Ann", "ann@example.org"));
				// The body holds a lone dot line and a line starting with two dots, and both must
				// arrive exactly as written; the link's href is a file path that the sent mail
				// must show as cid:mcss.
				message.BodySource = TempFile("page.html", "<link rel=stylesheet href=\"" + TempFile("style.css", css) + "\">\r\n<p>one</p>\r\n.\r\n..two\r\n<p>three</p>");
				message.BodyFormat = CMailMessageFormat.HTML;
				message.ImageDisplayMode = CMailMessageImageMode.Embeded;
				message.SendMode = mode;
				using (Aiosmtpd server = new Aiosmtpd())
				{
					Assert.Equal("", Send(server.Port, message).LastError);
					string mail = server.Mails(1)[0];
					Assert.Contains("<link rel=stylesheet href=\"cid:mcss\">\n<p>one</p>\n.\n..two\n<p>three</p>\n\n" + Unlicensed, mail);
					const string qp = "Content-Transfer-Encoding: quoted-printable\n\n";
					// Takes the text after the first quoted-printable header as the stylesheet
					// part.
					string part = mail.Substring(mail.IndexOf(qp) + qp.Length);
					// Decodes quoted-printable: soft line breaks "=\n" are removed, then each =XX
					// becomes the character with that hex code, so =3D becomes "=". StartsWith
					// allows MIME text after the stylesheet.
					part = Regex.Replace(part.Replace("=\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
					Assert.StartsWith(css, part);
				}
			}
		}

		[Fact]
		public void MailRefusedAfterItsDataGivesLastError()
		{
			foreach (CMailSendingMode mode in new[] { CMailSendingMode.Normal, CMailSendingMode.MailingList })
				// The server answers the end of the data with 552 Error: Too much mail data.
				using (Aiosmtpd server = new Aiosmtpd("-s 200"))
				{
					CMailMessage message = NewMessage("More words than the server takes.", new CRecipient("Ann", "ann@example.org"));
					message.SendMode = mode;
					// The same fixed error text is expected in both sending modes.
					Assert.Equal("Error communicating server!", Send(server.Port, message).LastError);
				}
		}

		[Fact]
		public void RefusedLoginGivesAuthenticationFailed()
		{
			// Answers HELO with 250, and both AUTH LOGIN and the expected first credential line
			// with 334 prompts; any other line, including the second credential, gets 535.
			ScriptedServer server = new ScriptedServer("220 scripted", line => line.StartsWith("HELO ") ? "250 hello"
				: line == "AUTH LOGIN" ? "334 VXNlcm5hbWU6" : line == "dXNlcg==" ? "334 UGFzc3dvcmQ6" : "535 refused");
			CSmtpMail smtp = Send(server.Port, NewMessage("y"), "user");
			// Joined before Lines is read, so every received line is recorded.
			server.Thread.Join(10000);

			Assert.Equal("Authentication failed!", smtp.LastError);
			// The client greets with HELO and the local host name, then sends its credentials one
			// per line, and closes after the refusal without sending another line.
			Assert.Equal(new[] { "HELO " + Dns.GetHostName(), "AUTH LOGIN", "dXNlcg==", "c2VjcmV0" }, server.Lines.ToArray());
		}

		[Fact]
		public void MissingOrRefusingServerGivesLastError()
		{
			// Nothing listens on a fresh free port, so the connection fails; only a non-empty
			// error is required.
			Assert.NotEqual("", Send(FreePort(), NewMessage("y")).LastError);

			// A 554 greeting must make the client give up with the fixed error text.
			ScriptedServer server = new ScriptedServer("554 no service here", line => null);
			Assert.Equal("Error communicating server!", Send(server.Port, NewMessage("y")).LastError);
		}
	}
}
