/*
 * Runs the link check on BannerExtractionForm against a local HTTP server. PageServer answers each
 * request on the thread pool, so a held /slow request doesn't block the others. Add seeds a doc
 * with description "old" and status NONE, so any change shows the check touched it. Run shows the
 * form modally while a Windows Forms timer, ticking on the UI thread, watches a condition or a 30
 * s deadline and clicks Finish Later. Finish and Progress find controls by text and type, and
 * Single throws if there are none or several.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Client;
using MiveLinDomain;
using MiveLinDomain.Database;
using Xunit;

namespace PeerMark.Tests
{
	/// <summary>"Check Bookmark Links": BannerExtractionForm against pages of a 127.0.0.1 server.</summary>
	public class LinkCheckTests
	{
		/// <summary>
		/// {0} is filled with the request path twice: in the description "About x" and in the body
		/// "Apples and x". The stored search text is expected lowercased.
		/// </summary>
		const string Page = "<html><head><title>T</title><meta name=\"description\" content=\"About {0}\"></head><body>Apples and {0}</body></html>";

		/// <summary>Answers GET /name with a page about name, /missing with 404, /slow only once disposed.</summary>
		sealed class PageServer : IDisposable
		{
			/// <summary>
			/// Port 0 lets the system pick a free port, and Url reads the assigned port back.
			/// </summary>
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			/// <summary>
			/// This stays unset so /slow requests block until Dispose sets it.
			/// </summary>
			readonly ManualResetEvent stopped = new ManualResetEvent(false);

			public PageServer()
			{
				listener.Start();
				new Thread(delegate ()
				{
					// Stop makes AcceptTcpClient throw SocketException, which ends the loop.
					try { while (true) { TcpClient c = listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Answer(c)); } }
					catch (SocketException) { }
				}) { IsBackground = true }.Start();
			}

			public string Url(string path) { return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/" + path; }

			void Answer(TcpClient c)
			{
				using (c)
				{
					StreamReader reader = new StreamReader(c.GetStream());
					// "GET /pears HTTP/1.1" splits to "/pears", and Substring(1) leaves "pears".
					string path = reader.ReadLine().Split(' ')[1].Substring(1);
					while (reader.ReadLine().Length > 0) { }
					if (path == "slow") stopped.WaitOne();
					byte[] body = Encoding.UTF8.GetBytes(string.Format(Page, path));
					// Only "missing" gets 404. Content-Length counts UTF-8 bytes, not characters.
					byte[] head = Encoding.ASCII.GetBytes((path == "missing" ? "HTTP/1.0 404 Not Found" : "HTTP/1.0 200 OK")
						+ "\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
					c.GetStream().Write(head, 0, head.Length);
					c.GetStream().Write(body, 0, body.Length);
				}
			}

			/// <summary>
			/// The event is set before Stop so blocked /slow answers can finish.
			/// </summary>
			public void Dispose() { stopped.Set(); listener.Stop(); }
		}

		static Doc Add(Connection c, string uri)
		{
			Doc doc = DatabaseTests.AddDoc(c, uri, 1, 1, DateTime.Now);
			doc.Description = "old"; doc.Status = Doc.STATUS_NONE;
			c.beginTransaction(); DocPeerBase.Update(c, doc); c.commit();
			return doc;
		}

		/// <summary>Shows the form until it closes, or until until() holds and then "Finish Later" is clicked; at most 30 s.</summary>
		static BannerExtractionForm Run(Connection c, IList docs, Func<BannerExtractionForm, bool> until = null)
		{
			BannerExtractionForm form = new BannerExtractionForm(c, docs);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
			DateTime end = DateTime.Now.AddSeconds(30);
			timer.Tick += delegate { if (DateTime.Now > end || (until != null && until(form))) { timer.Stop(); Finish(form).PerformClick(); } };
			timer.Start();
			form.ShowDialog();
			timer.Dispose();
			// Reaching the deadline fails the test even though Finish Later was clicked.
			Assert.True(DateTime.Now < end, "the form did not close itself");
			return form;
		}

		static Button Finish(Form form) { return form.Controls.OfType<Button>().Single(b => b.Text == "Finish Later"); }
		static string Progress(Form form) { return form.Controls.OfType<StatusBar>().Single().Panels[0].Text; }

		[Fact]
		public void CheckStoresStatusDescriptionAndWordsOfEveryBookmark()
		{
			Connection c = TestEnv.NewModel().Connection;
			using (PageServer server = new PageServer())
			{
				Doc[] docs = new[] { "pears", "plums", "figs", "limes", "kiwis", "dates" }.Select(p => Add(c, server.Url(p))).ToArray();
				using (BannerExtractionForm form = Run(c, docs))
					Assert.Equal("6/6 done", Progress(form));
				foreach (Doc d in docs)
				{
					string fruit = d.Uri.Substring(d.Uri.LastIndexOf('/') + 1);
					Doc stored = DocPeerBase.Load(c, d.Id);
					Assert.Equal(new[] { Doc.STATUS_OK, "About " + fruit }, new[] { stored.Status, stored.Description });
					Assert.Contains("apples and " + fruit, DocPeerBase.LoadSearch(c, d.Id));
				}
			}
		}

		[Fact]
		public void PageNotThereIsNotFoundAndKeepsItsDescription()
		{
			Connection c = TestEnv.NewModel().Connection;
			// Nothing listens on a free port, so the connection is refused, and such a doc is
			// expected to be marked not found like the 404 page.
			string nobody = "http://127.0.0.1:" + SmtpTests.FreePort() + "/";
			using (PageServer server = new PageServer())
			{
				Doc[] docs = { Add(c, server.Url("missing")), Add(c, nobody) };
				Run(c, docs).Dispose();
				foreach (Doc d in docs)
				{
					Doc stored = DocPeerBase.Load(c, d.Id);
					Assert.Equal(new[] { Doc.STATUS_NOT_FOUND, "old" }, new[] { stored.Status, stored.Description });
				}
			}
		}

		[Fact]
		public void PageThatNeverAnswersIsTimedOut()
		{
			Connection c = TestEnv.NewModel().Connection;
			using (PageServer server = new PageServer())
			{
				Doc slow = Add(c, server.Url("slow"));
				Run(c, new[] { slow }).Dispose();
				Assert.Equal(Doc.STATUS_TIMED_OUT, DocPeerBase.Load(c, slow.Id).Status);
			}
		}

		[Fact]
		public void FinishLaterStopsEveryThreadAndKeepsWhatWasChecked()
		{
			Connection c = TestEnv.NewModel().Connection;
			using (PageServer server = new PageServer())
			{
				Doc slow = Add(c, server.Url("slow")), fast = Add(c, server.Url("pears"));
				// The check is stopped as soon as the fast doc is stored OK, while /slow is still
				// blocked.
				BannerExtractionForm form = Run(c, new[] { slow, fast }, f => DocPeerBase.Load(c, fast.Id).Status == Doc.STATUS_OK);
				// Private fields are read by reflection. Lists are flattened, and each object's
				// Thread property is collected, seven in all.
				Thread[] threads = new[] { "browserControllers", "databaseUpdateController", "popupCloser" }
					.Select(n => typeof(BannerExtractionForm).GetField(n, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form))
					.SelectMany(o => o is IList l ? l.Cast<object>() : new[] { o })
					.Select(o => (Thread)o.GetType().GetProperty("Thread").GetValue(o)).ToArray();
				Assert.Equal(7, threads.Length);
				form.Dispose();
				Assert.DoesNotContain(threads, t => t.IsAlive);
				Assert.Equal(new[] { Doc.STATUS_OK, "About pears" }, new[] { DocPeerBase.Load(c, fast.Id).Status, DocPeerBase.Load(c, fast.Id).Description });
				// The unfinished doc keeps its seeded status and description.
				Assert.Equal(new[] { Doc.STATUS_NONE, "old" }, new[] { DocPeerBase.Load(c, slow.Id).Status, DocPeerBase.Load(c, slow.Id).Description });
			}
		}
	}
}
