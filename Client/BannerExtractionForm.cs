/*
 * Checks a list of stored links by loading each one in one of five embedded browsers, capturing a
 * picture of the page and its words, and writing the outcome back to the database. The constructor
 * queues one Message per Doc on a request channel that five BrowserController threads share. Each
 * thread navigates, waits for the page or a 15 second timeout, and sends the filled Message on a
 * response channel. A single DatabaseUpdateController thread drains that channel, updates the
 * status bar and progress bar, and stores each result in a transaction. A PopupCloser thread
 * closes new IEFrame windows while the form runs, and disposing the form interrupts and joins all
 * these threads.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Text;
using System.Media;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using MsHtmHstInterop;
using MiveLinDomain;
using MiveLinDomain.Database;
using MiveLinDomain.Net;
using CustomControls;
using Util;
using ThreadMessaging;
using mshtml;

namespace Client
{
	#region BannerExtractionForm
	/// <summary>
	/// Summary description for BannerExtractionForm.
	/// </summary>
	public class BannerExtractionForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Five controllers, one per browser control, created in the constructor and emptied by
		/// ShutdownControllers.
		/// </summary>
		private System.Collections.ArrayList browserControllers;
		/// <summary>
		/// Shared by all five browser threads, each taking the next queued Message.
		/// </summary>
		private ThreadChannel requestChannel;
		/// <summary>
		/// Every browser thread sends its finished Messages here, and only the database thread
		/// receives them.
		/// </summary>
		private ThreadChannel responseChannel;
		private DatabaseUpdateController databaseUpdateController = null;
		private PopupCloser popupCloser = null;
		/// <summary>
		/// Serves as both work item and result: the constructor fills id and url from a Doc, and a
		/// browser thread fills the rest. Being a struct, the copy taken from the channel is what
		/// the browser thread changes and sends on.
		/// </summary>
		struct Message
		{
			public long id;
			public string url;
			public string searchWords;
			public string description;
			public Image image;
			public string status;
			public Message(Doc doc)
			{
				id = doc.Id;
				url = doc.Uri;
				searchWords = null;
				description = null;
				image = null;
				// STATUS_NONE marks a Message not yet processed, and the browser thread replaces
				// it with a final status.
				status = Doc.STATUS_NONE;
			}
		}
		/// <summary>
		/// Drives one browser control from its own thread: it takes a Message, navigates, waits for
		/// the page, then captures an image and the page words. It also serves as the document host
		/// UI handler for its browser.
		/// </summary>
		class BrowserController : IDocHostUIHandler
		{
			private static int nextId = 1;
			/// <summary>
			/// Collects every document whose DocumentComplete fires during the current navigation,
			/// frames included; run clears it before each request.
			/// </summary>
			private IList documents;
			/// <summary>
			/// The requested URL; only a DocumentComplete for exactly this string wakes the waiting
			/// thread.
			/// </summary>
			private string url;
			/// <summary>
			/// Monitor that hands the completion signal from the UI thread's event handler to run.
			/// </summary>
			private object documentCompleteLock;
			private AxSHDocVw.AxWebBrowser browser;
			private ThreadChannel inChannel;
			private ThreadChannel outChannel;
			private Thread myThread;
			/// <summary>
			/// Outcome of the current navigation: reset to STATUS_NONE per request and set to
			/// STATUS_NOT_FOUND by a navigation error or an exception.
			/// </summary>
			private string status;
			public BrowserController(AxSHDocVw.AxWebBrowser browser, ThreadChannel inChannel, ThreadChannel outChannel)
			{
				this.browser = browser;
				this.inChannel = inChannel;
				this.outChannel = outChannel;
				this.documentCompleteLock = new object();
				// Pages complete on the UI thread while this controller's thread clears and reads the list.
				this.documents = ArrayList.Synchronized(new ArrayList());
				browser.DocumentComplete += new AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEventHandler(this.browser_DocumentComplete);
				browser.NavigateError += new AxSHDocVw.DWebBrowserEvents2_NavigateErrorEventHandler(this.browser_NavigateError);
				// The thread is created here but started by the form, after all five controllers
				// exist.
				this.myThread = new Thread(new ThreadStart(this.run));
				this.myThread.IsBackground = true;
				this.myThread.Name = "BrowserController-" + (nextId++);
				// Navigating to about:blank first gives the control a document, whose ICustomDoc
				// then takes this object as its UI handler.
				browser.Navigate("about:blank");
				ICustomDoc customDoc = browser.Document as ICustomDoc;
				customDoc.SetUIHandler(this);

			}

			public Thread Thread
			{
				get
				{
					return myThread;
				}
			}


			/// <summary>
			/// Joins the outerHTML of every collected document, separated by spaces, and runs
			/// WordExtractor over the result. Both outputs stay empty when reading a document
			/// fails, when parsing throws, or when the extractor does not report Finished.
			/// </summary>
			private void GetSearchWords(out string search, out string description)
			{
				search = "";
				description = "";
				StringBuilder sb = new StringBuilder();
				try
				{
					Console.WriteLine("Parsing {0} documents", documents.Count);
					// Enumerates a copy, since DocumentComplete can add to the list from the UI
					// thread during this loop.
					foreach (IHTMLDocument3 d in new ArrayList(documents))
					{
						if (d != null)
						{
							sb.Append(d.documentElement.outerHTML);
							sb.Append(" ");							
						}
					}
				}
				catch (Exception)
				{
					return;
				}

				WordExtractor wordExtractor = new WordExtractor();
				try
				{
					wordExtractor.Parse(sb.ToString());					
				} catch(Exception)
				{
					return;
				}
				if (wordExtractor.Status == WordExtractorStatus.Finished)
				{
					search = WordExtractor.PrintWords(wordExtractor.Dictionary);
					description = wordExtractor.MetaDescription;
				}
			}

			/// <summary>
			/// Loops until interrupted. A received Message is sent back with a final status unless
			/// an interrupt, or an error outside the inner handlers, ends the request.
			/// </summary>
			private void run()
			{
				while(true)
				{

					// Drops the documents of the previous page so GetSearchWords sees only this
					// navigation.
					documents.Clear();					
					try 
					{
						Message message = (Message)inChannel.Receive();
						status = Doc.STATUS_NONE;
						bool timedOut = false;
						try {
						
							// Set before Navigate so browser_DocumentComplete can match the
							// completion for this request.
							url = message.url;
							browser.Navigate(message.url);
							lock (documentCompleteLock)
							{
								// A pulse ends the wait only once ReadyState reports complete;
								// otherwise the thread waits up to another 15 seconds.
								while (browser.ReadyState != SHDocVw.tagREADYSTATE.READYSTATE_COMPLETE)
								{
									// Wait returns false after 15 seconds without a pulse, so timedOut is
									// true on timeout. A page that never matches the requested URL
									// always ends this way.
									timedOut = !Monitor.Wait(documentCompleteLock, new TimeSpan(0, 0, 15));						
									if (timedOut)
									{
										browser.Stop();
										Console.WriteLine(Thread.Name + ": timed out");
										break;
									}
								}
							}
						}
						catch (ThreadInterruptedException)
						{
							Console.WriteLine(Thread.Name + ": Got interrupt");
							break;
						}
						catch (Exception e)
						{
							try
							{
								browser.Stop();
							} catch (Exception) 
							{}
							status = Doc.STATUS_NOT_FOUND;
							Console.WriteLine("Exception " + e.Message);
							try
							{
								Thread.Sleep(new TimeSpan(0, 0, 15));
							}
							catch (ThreadInterruptedException)
							{
								break;
							}
						}

						// STATUS_NONE here means no navigation error and no exception occurred,
						// which includes a timed-out page, so the image and words are still
						// captured after a half-second pause.
						if (status == Doc.STATUS_NONE)
						{
							try 
							{
								Thread.Sleep(500);
							}
							catch(ThreadInterruptedException)
							{
								break;
							}
							try
							{
								// A failed capture leaves the image null, and the database thread
								// then skips the image write.
								message.image = GraphicsUtil.GetImageFromBrowser(browser.Handle);
							}
							catch(Exception e)
							{
								message.image = null;
								Console.WriteLine("GetImageFromBrowser exception: " + e.Message);
							}
							try 
							{
								GetSearchWords(out message.searchWords, out message.description);
							}
							catch(Exception e)
							{
								message.searchWords = "";
								message.description = "";
								Console.WriteLine("GetSearchWords exception: " + e.Message);
							}
							// A timed-out page keeps whatever was captured but is reported as
							// STATUS_TIMED_OUT rather than STATUS_OK.
							if (timedOut)
							{
								message.status = Doc.STATUS_TIMED_OUT;
							}
							else
							{
								message.status = Doc.STATUS_OK;
							}
						}
						else
						{
							// On the error path the Message carries only the status: image, words
							// and description stay as the Message constructor set them.
							message.status = status;
						}
						outChannel.Send(message);
					}
					catch (ThreadInterruptedException)
					{
						Console.WriteLine(Thread.Name + ": Got interrupt");
						break;
					}
					catch (Exception e)
					{
						Console.WriteLine("Exception in outer loop" + e.Message);
					}
				}
				// Releases the collected document references when the thread ends.
				documents.Clear();
			}

			/// <summary>
			/// Runs on the UI thread for the top page and for each frame. Every completed document
			/// is collected, but only an exact match with the requested URL pulses run.
			/// </summary>
			private void browser_DocumentComplete(object sender, AxSHDocVw.DWebBrowserEvents2_DocumentCompleteEvent e)
			{
				SHDocVw.WebBrowser browser = (SHDocVw.WebBrowser)e.pDisp;
				documents.Add(browser.Document);
				if (url != null && url.Equals(e.uRL))
				{
					lock (documentCompleteLock)
					{
						Monitor.PulseAll(documentCompleteLock);
					}
				}
			}

			/// <summary>
			/// Also raised on the UI thread; run reads this status after its wait ends and reports
			/// the page as not found.
			/// </summary>
			private void browser_NavigateError(object sender, AxSHDocVw.DWebBrowserEvents2_NavigateErrorEvent e)
			{
				status = Doc.STATUS_NOT_FOUND;
				Console.WriteLine("NavigateError: " + e.statusCode + ", " + e.ToString());
			}

			/// <summary>
			/// The IDocHostUIHandler members other than GetHostInfo are empty or return null
			/// outputs.
			/// </summary>
			public void EnableModeless(int fEnable) {}
			public void FilterDataObject(MsHtmHstInterop.IDataObject pDO,out MsHtmHstInterop.IDataObject ppDORet) { ppDORet = null; }
			public void GetDropTarget(MsHtmHstInterop.IDropTarget pDropTarget,out MsHtmHstInterop.IDropTarget ppDropTarget) { ppDropTarget = null;}
			public void GetExternal( out object ppDispatch) { ppDispatch = null; }
			public void GetHostInfo( ref _DOCHOSTUIINFO pInfo )
			{
				// Adds the no 3D border, no scroll bars and inactive-script flags while keeping
				// any flags already set.
				pInfo.dwFlags |= ((uint)(DOCHOSTUIFLAG.DOCHOSTUIFLAG_NO3DBORDER | DOCHOSTUIFLAG.DOCHOSTUIFLAG_SCROLL_NO | DOCHOSTUIFLAG.DOCHOSTUIFLAG_DISABLE_SCRIPT_INACTIVE));
			}
			public void GetOptionKeyPath(out string pchKey,uint dw) { pchKey = null; }
			public void HideUI() { }
			public void OnDocWindowActivate(int fActivate) { }
			public void OnFrameWindowActivate(int fActivate) { }
			public void ResizeBorder(ref MsHtmHstInterop.tagRECT prcBorder,MsHtmHstInterop.IOleInPlaceUIWindow pUIWindow,int fRameWindow) { }
			public void ShowContextMenu(uint dwID,ref MsHtmHstInterop.tagPOINT ppt,object pcmdtReserved,object pdispReserved ) { }
			public void ShowUI( uint dwID,MsHtmHstInterop.IOleInPlaceActiveObject pActiveObject,MsHtmHstInterop.IOleCommandTarget pCommandTarget,MsHtmHstInterop.IOleInPlaceFrame pFrame, MsHtmHstInterop.IOleInPlaceUIWindow pDoc ) { }
			public void TranslateAccelerator(ref MsHtmHstInterop.tagMSG lpmsg, ref System.Guid pguidCmdGroup, uint nCmdID) { }

			public void TranslateUrl(uint dwTranslate,ref ushort pchURLIn,IntPtr ppchURLOut) { }
			public void UpdateUI( ) { }
		}

		/// <summary>
		/// Consumes results on its own thread until it has received total of them, then closes its
		/// connection and clicks the finish button.
		/// </summary>
		class DatabaseUpdateController
		{
			private MiveLinDomain.Database.Connection connection;
			private ThreadChannel inChannel;			
			private Thread myThread;
			private static int nextId = 1;
			private StatusBarPanel countPanel;
			private StatusBarPanel timePanel;
			private ProgressBar progressBar;
			private Button finishButton;
			private int total;
			private int count;
			public DatabaseUpdateController(
				MiveLinDomain.Database.Connection connection,
				StatusBarPanel countPanel,
				StatusBarPanel timePanel,
				ProgressBar progressBar,
				Button finishButton,
				ThreadChannel inChannel,
				int total)
			{
				this.inChannel = inChannel;
				this.countPanel = countPanel;
				this.timePanel = timePanel;
				this.progressBar = progressBar;
				this.finishButton = finishButton;
				// Works on connection.clone(), which run closes when it ends.
				this.connection = connection.clone();
				this.total = total;
				this.count = 0;
				this.myThread = new Thread(new ThreadStart(this.run));
				this.myThread.IsBackground = true;
				this.myThread.Name = "DatabaseUpdateController-" + (nextId++);
			}

			public Thread Thread
			{
				get { return myThread; }
			}

			/// <summary>
			/// With a total of zero the loop never runs, so the connection closes and the finish
			/// button is clicked at once.
			/// </summary>
			private void run()
			{
				DateTime t0 = System.DateTime.Now;
				DateTime t1 = System.DateTime.Now;
				timePanel.Text = "Estimating remaining time...";
				while(count < total)
				{
					try
					{
						Message message = (Message)inChannel.Receive();
						// A result counts once received, even if loading or storing it fails
						// below.
						count++;
						countPanel.Text = String.Format("{0}/{1} done", count, total);
						// Percent of results received, truncated: for example, 3 of 8 gives 37.
						progressBar.Value = (int) (((double)count / total) * 100);

						DateTime now = System.DateTime.Now;
						TimeSpan tsDiff = now.Subtract(t0);
						// avg is seconds per result so far; approx is avg times the results still
						// due.
						double avg = tsDiff.TotalSeconds / count;
						double approx = avg * (total - count);
						// From the eleventh result on, the estimate is 90 percent of the time left
						// until t1, the end time projected at the tenth result, plus 10 percent of
						// the current average projection. Example: with a total of 100, a tenth
						// result after 20 s sets t1 180 s ahead; at the twentieth result, 45 s in,
						// the estimate is 0.9*155 + 0.1*2.25*80 = 157.5 s, shown as 2 minutes.
						if (count > 10)
						{
							double secondsFromAvg = 0.9 * t1.Subtract(now).TotalSeconds + 0.1 * (avg * (total - count));
							TimeSpan ts = new TimeSpan(0, 0, (int) secondsFromAvg);
							// Minutes are truncated, so 179 s shows as 2 minutes and 60 to 119 s
							// as 1 minute. Once t1 has passed, a negative estimate falls through
							// to the under-30-seconds text.
							if ((int) ts.TotalMinutes > 1)
							{
								timePanel.Text = String.Format("{0} minutes remaining", (int) ts.TotalMinutes);
							}
							else if ((int)ts.TotalMinutes == 1)
							{
								timePanel.Text = "1 minute remaining";
							}
							else
							{
								if ((int)ts.TotalSeconds < 30)
								{
									timePanel.Text = "Less than 30 seconds remaining";
								}
								else
								{
									timePanel.Text = "Less than one minute remaining";
								}
							}
						}
						else if (count == 10)
						{
							// Fixes the projected end time once, from the average of the first ten
							// results.
							t1 = System.DateTime.Now.AddSeconds(approx);
						}



						// A Doc that is not found is skipped without a write, though it still
						// counts toward the total.
						Doc doc = DocPeerBase.Load(connection, message.id);
						if (doc != null)
						{
							// All writes for one result share one transaction. An empty
							// description or empty words, or a null image, leaves those stored
							// values untouched.
							connection.beginTransaction();
							doc.Status = message.status;
							if (message.description != null && message.description.Length > 0)
							{
								doc.Description = message.description;
							}
							DocPeerBase.Update(connection, doc);
							if (message.searchWords != null && message.searchWords.Length > 0)
							{
								DocPeerBase.UpdateSearch(connection, message.id, message.searchWords);
							}
							if (message.image != null)
							{
								DocPeerBase.UpdateImage(connection, message.id, message.image);
							}
							connection.commit();
						}
					}
					catch (ThreadInterruptedException)
					{
						// An interrupt ends the loop early; the connection is still closed and the
						// finish button still clicked.
						break;
					}
					catch (Exception)
					{
						// A result that fails to store is rolled back, so its transaction does not
						// stay open under the results that follow.
						if (connection.TransactionCount > 0)
						{
							try { connection.rollback(); } catch (Exception) {}
						}
					}
				}
				connection.close();
				finishButton.PerformClick();
			}
		}

		/// <summary>
		/// Closes any window of class IEFrame that was not open when its thread started, checking
		/// every half second.
		/// </summary>
		class PopupCloser
		{
			private Thread myThread;
			public PopupCloser()
			{
				this.myThread = new Thread(new ThreadStart(this.run));
				this.myThread.IsBackground = true;
				this.myThread.Name = "PopupCloser-" + (nextId++);
			}

			public Thread Thread
			{
				get { return myThread; }
			}
			static int nextId = 1;

			private void run()
			{
				HybridDictionary initial;
				try
				{
					// Takes a snapshot of the IEFrame handles present at start, which are never
					// closed. Any failure here ends the thread before it closes anything.
					initial = new HybridDictionary();
					EnumWindows enumWindows = new EnumWindows();
					enumWindows.GetWindows();
					foreach (EnumWindowsItem item in enumWindows.Items)
					{
						string className = item.ClassName;
						if (className != null && className.Equals("IEFrame"))
						{
							initial.Add(item.Handle, null);
						}
					}
				}
				catch (Exception)
				{
					return;
				}
				while(true)
				{
					try
					{
						Thread.Sleep(500);
						EnumWindows enumWindows = new EnumWindows();
						enumWindows.GetWindows();
						foreach (EnumWindowsItem item in enumWindows.Items)
						{
							string className = item.ClassName;
							if (className != null && className.Equals("IEFrame") && !initial.Contains(item.Handle))
							{
								item.Close();
							}
						}
					}
					catch(ThreadInterruptedException)
					{
						break;
					}
					catch (Exception)
					{
						break;
					}
				}
			}
		}
		private System.Windows.Forms.Button button2;
		private AxSHDocVw.AxWebBrowser browser1;
		private AxSHDocVw.AxWebBrowser browser2;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel1;
		private System.Windows.Forms.StatusBarPanel statusBarPanel2;
		private AxSHDocVw.AxWebBrowser browser3;
		private AxSHDocVw.AxWebBrowser browser4;
		private AxSHDocVw.AxWebBrowser browser5;
		private System.Windows.Forms.ProgressBar progressBar1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Starts the five browser threads before queuing the requests, so work begins while the
		/// rest are still being sent. The database thread then starts with docList.Count as the
		/// number of results to wait for, and the popup closer starts last.
		/// </summary>
		public BannerExtractionForm(MiveLinDomain.Database.Connection connection, IList docList)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.requestChannel = new ThreadChannel(10000);
			this.responseChannel = new ThreadChannel(10);

			this.browserControllers = new ArrayList();
			this.browserControllers.Add(new BrowserController(this.browser1, requestChannel, responseChannel));
			this.browserControllers.Add(new BrowserController(this.browser2, requestChannel, responseChannel));
			this.browserControllers.Add(new BrowserController(this.browser3, requestChannel, responseChannel));
			this.browserControllers.Add(new BrowserController(this.browser4, requestChannel, responseChannel));
			this.browserControllers.Add(new BrowserController(this.browser5, requestChannel, responseChannel));
			foreach (BrowserController browserController in browserControllers)
			{
				browserController.Thread.Start();
			}

			foreach (Doc doc in docList)
			{
				requestChannel.Send(new Message(doc));
			}

			databaseUpdateController = new DatabaseUpdateController(connection, statusBarPanel1, statusBarPanel2, progressBar1, button2, responseChannel, docList.Count);
			databaseUpdateController.Thread.Start();

			this.popupCloser = new PopupCloser();
			this.popupCloser.Thread.Start();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Stops the worker threads before the controls they use are disposed.
			ShutdownControllers();
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BannerExtractionForm));
			this.browser1 = new AxSHDocVw.AxWebBrowser();
			this.browser2 = new AxSHDocVw.AxWebBrowser();
			this.button2 = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.browser3 = new AxSHDocVw.AxWebBrowser();
			this.browser4 = new AxSHDocVw.AxWebBrowser();
			this.browser5 = new AxSHDocVw.AxWebBrowser();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			((System.ComponentModel.ISupportInitialize)(this.browser1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.browser2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.browser3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.browser4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.browser5)).BeginInit();
			this.SuspendLayout();
			// 
			// browser1
			// 
			this.browser1.Enabled = true;
			this.browser1.Location = new System.Drawing.Point(0, 0);
			this.browser1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("browser1.OcxState")));
			this.browser1.Size = new System.Drawing.Size(600, 120);
			this.browser1.TabIndex = 0;
			this.browser1.TabStop = false;
			// 
			// browser2
			// 
			this.browser2.Enabled = true;
			this.browser2.Location = new System.Drawing.Point(0, 120);
			this.browser2.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("browser2.OcxState")));
			this.browser2.Size = new System.Drawing.Size(600, 120);
			this.browser2.TabIndex = 0;
			this.browser2.TabStop = false;
			// 
			// button2
			// 
			this.button2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button2.Location = new System.Drawing.Point(480, 606);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(112, 20);
			this.button2.TabIndex = 4;
			this.button2.Text = "Finish Later";
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 604);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanel1,
																						  this.statusBarPanel2});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(600, 22);
			this.statusBar1.SizingGrip = false;
			this.statusBar1.TabIndex = 6;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.statusBarPanel1.ToolTipText = "Progress";
			this.statusBarPanel1.Width = 80;
			// 
			// statusBarPanel2
			// 
			this.statusBarPanel2.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.statusBarPanel2.Text = "Estimating remaining time...";
			this.statusBarPanel2.ToolTipText = "Time remaining";
			this.statusBarPanel2.Width = 160;
			// 
			// browser3
			// 
			this.browser3.Enabled = true;
			this.browser3.Location = new System.Drawing.Point(0, 240);
			this.browser3.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("browser3.OcxState")));
			this.browser3.Size = new System.Drawing.Size(600, 120);
			this.browser3.TabIndex = 9;
			this.browser3.TabStop = false;
			// 
			// browser4
			// 
			this.browser4.Enabled = true;
			this.browser4.Location = new System.Drawing.Point(0, 360);
			this.browser4.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("browser4.OcxState")));
			this.browser4.Size = new System.Drawing.Size(600, 120);
			this.browser4.TabIndex = 11;
			this.browser4.TabStop = false;
			// 
			// browser5
			// 
			this.browser5.Enabled = true;
			this.browser5.Location = new System.Drawing.Point(0, 480);
			this.browser5.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("browser5.OcxState")));
			this.browser5.Size = new System.Drawing.Size(600, 120);
			this.browser5.TabIndex = 13;
			this.browser5.TabStop = false;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(248, 606);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(224, 20);
			this.progressBar1.TabIndex = 15;
			// 
			// BannerExtractionForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(600, 626);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.browser5);
			this.Controls.Add(this.browser4);
			this.Controls.Add(this.browser3);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.browser1);
			this.Controls.Add(this.browser2);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BannerExtractionForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Check Bookmark Links";
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.browser1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.browser2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.browser3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.browser4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.browser5)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Interrupts every thread first and joins afterwards, so the threads wind down together
		/// rather than one at a time. Clearing the list and nulling the fields makes a second call
		/// a no-op, and lock(this) keeps two callers from running this at once.
		/// </summary>
		private void ShutdownControllers()
		{
			lock(this)
			{
				foreach (BrowserController browserController in browserControllers)
				{
					browserController.Thread.Interrupt();
				}
				if (databaseUpdateController != null)
				{
					databaseUpdateController.Thread.Interrupt();
				}
                if (popupCloser != null)
                {
                    popupCloser.Thread.Interrupt();
                }
				foreach (BrowserController browserController in browserControllers)
				{
					browserController.Thread.Join();
				}
				if (databaseUpdateController != null)
				{
					databaseUpdateController.Thread.Join();
				}
                if (popupCloser != null)
                {
                    popupCloser.Thread.Join();
                }
				browserControllers.Clear();
				databaseUpdateController = null;
				popupCloser = null;
			}
		}

		/// <summary>
		/// The database thread also clicks this button once it has received every result, so both
		/// finishing and Finish Later close the form.
		/// </summary>
		private void button2_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
	#endregion


}
