/*
 * Shows and edits a stored bookmark record (rank, tag and name) for the page open in the host
 * browser, and keeps that record and the page's usage data up to date. beforeNavigate resets the
 * per-page state and looks up the record by normalized URL. documentComplete hands each completed
 * document to ProcessCompleteDocument, which inserts a new record or raises the usage count of the
 * existing one. For new records it also stores extracted search words; when no image is stored it
 * starts a background thread to capture one. Changes are announced to other windows through
 * handle-named mailboxes that WatchForMailBox reads in an endless loop, handing work back to the
 * UI thread with BeginInvoke. The fields docid, foundMatchingUri, documents and
 * watchForDatabaseChangesEnabled carry state from navigation start to document completion.
 */
using System;
using System.Collections;
using System.Text;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

using BandObjectLib;
using mshtml;
using CustomControls;
using MiveLinDomain;
using MiveLinDomain.Net;
using ThreadMessaging;
using Util;

namespace Toolbar {
	[BandObject( "Peer>Mark", BandObjectStyle.Horizontal | BandObjectStyle.ExplorerToolbar, HelpText = "LanneNo Peer>Mark bookmark organizer" )]
	[Guid("D11C6CBC-75D5-4662-8E79-A43530D9118F")]
	public partial class ToolbarControl : BandObject {
		/// <summary>
		/// Frame documents gathered for search-word extraction; cleared by beforeNavigate and at
		/// the end of each top-level ProcessCompleteDocument pass.
		/// </summary>
		private IList documents;
		/// <summary>
		/// Compared as a string with other windows' handles so SignalDatabaseChange does not post
		/// to this toolbar's own mailbox.
		/// </summary>
		private string myMailBoxName;
		private ProcessMailBox myMailBox;
		/// <summary>
		/// Maps each search-menu MenuItem either to a document URI or to "mode:" plus a launch mode
		/// for the trailing "More..." item.
		/// </summary>
		private Hashtable menuToDocMap;
		/// <summary>
		/// Id of the record for the current top-level page; 0 from beforeNavigate until a match or
		/// insert sets it.
		/// </summary>
		private long docid;
		/// <summary>
		/// True once docid refers to a stored record; UpdateToolbar, UpdateSearchWords and
		/// titleChange depend on it.
		/// </summary>
		private bool foundMatchingUri;
		/// <summary>
		/// Set by Explorer_NavigateError and cleared by beforeNavigate; while set, documentComplete
		/// ignores completed documents.
		/// </summary>
		private bool navigateError;
		private CustomControls.Rating rating1;
		private System.Windows.Forms.ComboBox tagCombo;
		private System.Windows.Forms.TextBox nameBox;
		private System.Windows.Forms.ContextMenu toolbarCommandsMenu;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.ToolBarButton peerButton;
		private System.Windows.Forms.ImageList toolbar1ImageList;
		private System.Windows.Forms.ImageList toolbar2ImageList;
		private System.Windows.Forms.ToolBar toolBar2;
		private System.Windows.Forms.MenuItem clearHistoryMenuItem;
		private System.Windows.Forms.MenuItem registerMenuItem;
		private System.Windows.Forms.MenuItem launchMenuItem;
		private System.Windows.Forms.MenuItem helpMenuItem;
		private System.Windows.Forms.MenuItem aboutMenuItem;
		private System.Windows.Forms.ToolBarButton historyButton;
		private System.Windows.Forms.ToolBarButton oftenButton;
		private System.Windows.Forms.ToolBarButton deleteButton;
		private System.Windows.Forms.ToolBarButton separator1;
		private System.Windows.Forms.ContextMenu historySearchMenu;
		private System.Windows.Forms.ContextMenu frequencySearchMenu;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// While false, "database-change" messages are dropped, not queued; false from
		/// beforeNavigate until ProcessCompleteDocument finishes.
		/// </summary>
		private bool watchForDatabaseChangesEnabled = false;

		/// <summary>
		/// Stays null if the Model constructor throws.
		/// </summary>
		private Model model = null;
        
		public ToolbarControl() {
			try {
				// A failure here is swallowed; later steps run even if some controls were not
				// created.
				InitializeComponent();
			} catch( Exception ) {
			}

			try {
				// The list and the map must exist before any navigation or menu handler runs.
				this.documents = new ArrayList();
				menuToDocMap = new Hashtable( 50 );

				// Each path comes from PathTool under a key, with the given file name as default.
				String modelSqlFile = PathTool.GetPath( "mivelin.schemafile", "clientSchema.sql" );
				String modelDbFile = PathTool.GetPath( "mivelin.databasefile", "mivelin.db" );
				this.helpProvider1.HelpNamespace = PathTool.GetPath( "helpfile", "help_mark.chm" );
				// Event handlers for special keys must be added after initialization
				this.BackSpaceDown += new BandObject.BackspaceDownEventHandler( ToolbarControl_BackSpaceDown );
				try {
					// If the model cannot be built it stays null: CloseDW and Dispose pass it by, and the
					// other calls that use it rely on their own exception handling.
					this.model = new Model( modelSqlFile, modelDbFile );
				} catch( Exception ) {
					if ( this.model != null ) {
						this.model.Dispose();
						this.model = null;
					}
				}

				// Dropdown style for the toolbar2 is set 
				// programmatically because the designer writes errored code in the constructor
				this.toolBar2.DropDownArrows = true;
			} 
			catch( Exception ) {
			}
		}

		/// <summary>
		/// When the "history.days" property (default 1) is zero or below, unrated records are
		/// purged in one transaction before the band closes, the same rule ProcessCompleteDocument
		/// applies before an insert.
		/// </summary>
		public override void CloseDW( uint dwReserved ) {
			if (this.model != null && PropertyPeer.GetInteger( this.model.Connection, "history.days", 1 ) <= 0) {
				this.model.Connection.beginTransaction();
				DocPeer.DeleteUnratedOlderThan( this.model.Connection, -9999 );
				this.model.Connection.commit();
				this.SignalDatabaseChange();
			}
			base.CloseDW( dwReserved );
		}

		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if( components != null ) components.Dispose();
				if( this.model != null ) this.model.Dispose();
				this.myMailBox.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Purges unrated records in one transaction, notifies other windows, then confirms. Needs
		/// a non-null model.
		/// </summary>
		public void ClearHistory() {
			this.model.Connection.beginTransaction();
			DocPeer.DeleteUnratedOlderThan( this.model.Connection, -999999 );
			this.model.Connection.commit();
			this.SignalDatabaseChange();			
			MessageBox.Show( this, "History has been cleared.","Clear History",MessageBoxButtons.OK,MessageBoxIcon.Information );
		}
		
		/// <summary>
		/// Runs on the background thread started by ProcessCompleteDocument. After a one-second
		/// wait it captures the browser window's image and stores it for docid on a cloned
		/// connection, separate from the one the UI thread uses.
		/// </summary>
		private void UpdateBanner() {
			MiveLinDomain.Database.Connection connection = null;
			try {
				Thread.Sleep( 1000 );
				Image img = GraphicsUtil.GetImageFromBrowser( new IntPtr( this.Explorer.HWND ) );
				if ( img != null ) {
					connection = this.model.Connection.clone();
					if ( connection != null ) {
						connection.beginTransaction();
						DocPeerBase.UpdateImage( connection, this.docid, img );
						connection.commit();
						connection.close();
						// Cleared so the catch block does not close the connection a second time.
						connection = null;
					}
					img.Dispose();
				}
			}
			catch (Exception )  {
				// On failure, any open transaction is rolled back and the cloned connection is
				// closed.
				if ( connection != null ) {
					if ( connection.TransactionCount > 0 ) {
						connection.rollback();
					}
					connection.close();
				}
			}
		}
		
		/// <summary>
		/// Joins the outerHTML of every collected document, parses it into words, then stores the
		/// word list and the page's meta description for docid. These run in two separate
		/// transactions, so the description is still written if storing the words rolled back.
		/// </summary>
		private void UpdateSearchWords() {
			if ( !this.foundMatchingUri ) return;
			if ( this.documents == null || this.documents.Count == 0 ) return;

			System.Text.StringBuilder sb = new StringBuilder();
			try {
				foreach ( IHTMLDocument3 doc in this.documents ) {
					try {
						// A document that fails to yield its HTML is skipped; the rest are still
						// joined.
						sb.Append( doc.documentElement.outerHTML );
						sb.Append(" ");
					}
					catch(Exception) {}
				}
			}
			catch (Exception) {
				return;
			}
			
			WordExtractor wordExtractor = new WordExtractor();
			try {
				wordExtractor.Parse( sb.ToString() );
			}
			catch (Exception) {
				return;
			}

			try {
				// Nothing is stored unless parsing reached the Finished status.
				if ( wordExtractor.Status == WordExtractorStatus.Finished ) {
					try {
						this.model.Connection.beginTransaction();
						MiveLinDomain.DocPeerBase.
							UpdateSearch( this.model.Connection, this.docid, WordExtractor.PrintWords( wordExtractor.Dictionary ) );
						this.model.Connection.commit();
					} catch (Exception) {
						if ( this.model.Connection.TransactionCount > 0 ) {
							this.model.Connection.rollback();
						}
					}
					
					try {
						MiveLinDomain.Doc doc = MiveLinDomain.DocPeerBase.Load(this.model.Connection, docid);
						// Stops here if the record was removed after the words were stored.
						if ( doc == null ) return;
						doc.Description = wordExtractor.MetaDescription;
						this.model.Connection.beginTransaction();
						MiveLinDomain.DocPeerBase.Update( this.model.Connection, doc );
						this.model.Connection.commit();
					} catch (Exception) {
						if ( this.model.Connection.TransactionCount > 0 ) {
							this.model.Connection.rollback();
						}
					}
				}
			}
			catch (Exception) {}
		}

		public delegate void DatabaseChangedDelegate();
		
		/// <summary>
		/// Posts "database-change:none" to every other top-level window that has a title and is
		/// either a browser frame or titled like the launcher's window. Each mailbox is named by
		/// the window handle's decimal string, matching how LaunchMiveLin addresses windows.
		/// </summary>
		public void SignalDatabaseChange() {
			EnumWindows windows = new EnumWindows();
			windows.GetWindows();

			foreach( EnumWindowsItem window in windows.Items ) {
				// Windows without a title are skipped, even browser frames.
				if ( window.Text != null && window.Text.Length > 0 ) {
					if ( window.ClassName.Equals("IEFrame") || window.Text.Equals("Peer>Mark") || window.Text.StartsWith("Peer>Mark (Free")) {
						if ( window.Handle.ToString() != this.myMailBoxName ) {
							String boxName = window.Handle.ToString();							
							ProcessMailBox box = new ProcessMailBox( boxName, 1024 );
							// One-second delivery timeout; the result is ignored, so an unread
							// mailbox does not stop the broadcast.
							box.SetContent( "database-change:none", new TimeSpan(0,0,1) );
							box.Dispose();
						}
					}
				}
			}
		}

		public delegate void ProcessDocumentDelegate();

		/// <summary>
		/// Loops forever reading this toolbar's mailbox. Each message is split at its first colon
		/// only, so "navigate:a:b" gives action "navigate" and argument "a:b". Messages without a
		/// colon are ignored. The action is trimmed and lower-cased; the argument is kept as sent.
		/// </summary>
		private void WatchForMailBox() {
			EnumWindowsItem thisWindow = new EnumWindowsItem( new IntPtr( this.Explorer.HWND ) );
			DatabaseChangedDelegate databaseChangedDelegate = new DatabaseChangedDelegate( UpdateToolbar );
			ProcessDocumentDelegate checkMatchDelegate = new ProcessDocumentDelegate( ProcessCompleteDocument );
			while( true ) {
				String text = (String)this.myMailBox.Content;
				String[] tokens = text.Split( ":".ToCharArray(), 2 );
				if ( tokens != null ) {
					if ( tokens.Length == 2 ) {
						String action = tokens[0].Trim().ToLower();
						String arg = tokens[1];
						if ( action.Equals("navigate") ) {
							// The window is restored before navigating, so the page shows in a
							// visible frame.
							thisWindow.Restore();
							object target = arg;
							object no_value = new object();
							this.Explorer.Navigate2( ref target, ref no_value, ref no_value, ref no_value, ref no_value );
						}
						else if ( action.Equals("database-change") ) {
							if ( watchForDatabaseChangesEnabled == false ) continue;
							try {
								// The mailbox loop runs on its own thread, so the toolbar refresh
								// is marshalled onto the UI thread instead of touching
								// the controls from here.
								this.BeginInvoke( databaseChangedDelegate );
							}
							catch (Exception) { }
						}

						else if ( action.Equals("switch-database") ) {
							// Switches every database name to the configured schema and database
							// files, using the registration's first-run date, then repeats the
							// page processing on the UI thread against the new database.
							try {
								Registration reg = new Registration();
								DateTime time = reg.FirstRunDate;
								reg = null;

								String schema = PathTool.GetPath("mivelin.schemafile","clientSchema.sql");
								String db = PathTool.GetPath("mivelin.databasefile","mivelin.db");
								MiveLinDomain.Model.SwitchAllDatabaseNames( schema, db, time );
								this.BeginInvoke( checkMatchDelegate );
							} catch (Exception) {}
						}
					}
				}
			}
		}

		/// <summary>
		/// With a record for docid, copies its rank, tag and name into the controls; if that load
		/// returns null the controls stay as they are. Without a matching record, shows rank 0, the
		/// default tag and an empty name.
		/// </summary>
		private void UpdateToolbar() {
			if( this.foundMatchingUri ) {
				Doc doc = DocPeerBase.Load( this.model.Connection, this.docid );
				if ( doc == null ) return;
				if( doc != null ) {
					this.rating1.Points = doc.Rank;
					this.tagCombo.Text = doc.Tag;
					this.nameBox.Text = doc.Name;
				}
				else {
					this.rating1.Points = 0;
					this.tagCombo.Text = DocPeer.GetDefaultTag( this.model.Connection );
					this.nameBox.Text = "";
				}
			}
			else {
				this.rating1.Points = 0;
				this.tagCombo.Text = DocPeer.GetDefaultTag( this.model.Connection );
				this.nameBox.Text = "";
			}
		}

		/// <summary>
		/// True when no image is stored for the record; the loaded image is disposed by the using
		/// block.
		/// </summary>
		private bool MissingBanner( Doc doc ) {
			using ( Image image = DocPeerBase.LoadImage( this.model.Connection, doc.Id ) ) {
				return image == null;
			}
		}

		/// <summary>
		/// Builds one item per record plus a final "More..." item, all routed to
		/// searchMenuUrlClicked. Names over 40 characters are cut to 40 and "..." is added, so a
		/// 55-character name shows its first 40. An empty list yields only "More...".
		/// </summary>
		private void BuildSearchMenuItem( IList list, ContextMenu searchMenu, String mode ) {
			int MAX_CHARACTERS = 40;
			MenuItem[] items = new MenuItem[ list.Count + 1 ];
			for( int i=0; i<list.Count; ++i ) {
				Doc doc = (Doc)list[i];
				String name = doc.Name;
				if ( name.Length > MAX_CHARACTERS ) {
					name = name.Substring( 0, MAX_CHARACTERS ) + "...";
				}
				MenuItem item = new MenuItem(name, new EventHandler(this.searchMenuUrlClicked) );
				items[i] = item;
				this.menuToDocMap[item] = doc.Uri;
			}
			MenuItem more = new MenuItem( "More...", new EventHandler(this.searchMenuUrlClicked) );
			items[ list.Count ] = more;
			// A "mode:history" value makes a click launch the application in that mode instead of
			// navigating.
			this.menuToDocMap[more] = "mode:" + mode;
			searchMenu.MenuItems.Clear();
			searchMenu.MenuItems.AddRange( items );
		}

		/// <summary>
		/// Returns the first top-level window whose title matches the launcher's title or its
		/// free-edition prefix, or null.
		/// </summary>
		private EnumWindowsItem FindRunningMiveLin() {
			EnumWindows windows = new EnumWindows();
			windows.GetWindows();
			EnumWindowsItem window = null;
			foreach( EnumWindowsItem item in windows.Items ) {
				if ( item.Text.Equals("Peer>Mark") || item.Text.StartsWith("Peer>Mark (Free") ) {
					window = item;
					break;
				}
			}
			return window;
		}
		/// <summary>
		/// Starts the executable when no window is found, then checks once a second up to five
		/// times. A found window receives "launch:" plus the mode with a five-second timeout and is
		/// restored only when the message was delivered; if none is found, nothing is sent.
		/// </summary>
		private void LaunchMiveLin( String mode ) {
			EnumWindowsItem window = FindRunningMiveLin();

			if ( window == null ) {
				String mivelin = PathTool.GetPath("mivelin.executable","MiveLin.exe");
				Process.Start( mivelin );
				 
				TimeSpan sleepTime = new TimeSpan( 0,0,1 );
				for( int i=0; i<5; i++ ) {
					Thread.Sleep( sleepTime );
					window = FindRunningMiveLin();
					if ( window != null ) {
						break;
					}
				}
			}
			if ( window != null ) {
				String boxName = window.Handle.ToString();
				ProcessMailBox box = new ProcessMailBox( boxName, 1024 );
				bool wasSet = box.SetContent( "launch:" + mode, new TimeSpan( 0,0,5 ) );
				box.Dispose();
				
				if ( wasSet ) {
					window.Restore();
				}
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			ResourceManager resources = new ResourceManager(typeof(ToolbarControl));
			this.rating1 = new CustomControls.Rating();
			this.tagCombo = new System.Windows.Forms.ComboBox();
			this.nameBox = new System.Windows.Forms.TextBox();
			this.toolbarCommandsMenu = new System.Windows.Forms.ContextMenu();
			this.launchMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.clearHistoryMenuItem = new System.Windows.Forms.MenuItem();
			this.helpMenuItem = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.registerMenuItem = new System.Windows.Forms.MenuItem();
			this.aboutMenuItem = new System.Windows.Forms.MenuItem();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.peerButton = new System.Windows.Forms.ToolBarButton();
			this.toolbar1ImageList = new System.Windows.Forms.ImageList(this.components);
			this.toolbar2ImageList = new System.Windows.Forms.ImageList(this.components);
			this.toolBar2 = new System.Windows.Forms.ToolBar();
			this.historyButton = new System.Windows.Forms.ToolBarButton();
			this.historySearchMenu = new System.Windows.Forms.ContextMenu();
			this.oftenButton = new System.Windows.Forms.ToolBarButton();
			this.frequencySearchMenu = new System.Windows.Forms.ContextMenu();
			this.separator1 = new System.Windows.Forms.ToolBarButton();
			this.deleteButton = new System.Windows.Forms.ToolBarButton();
			this.SuspendLayout();
			// 
			// rating1
			// 
			this.rating1.BackgroundColor = System.Drawing.Color.Transparent;
			this.rating1.Dimension = 17;
			this.rating1.FrameColor = System.Drawing.Color.Black;
			this.rating1.FrameWidth = 0;
			this.rating1.Location = new System.Drawing.Point(208, 2);
			this.rating1.Margin = 0;
			this.rating1.MaxPoints = 5;
			this.rating1.Name = "rating1";
			this.rating1.Points = 0;
			this.rating1.Selected = 0;
			this.rating1.ShapeOffEdgeColor = System.Drawing.Color.DarkGray;
			this.rating1.ShapeOffEdgeWidth = 0;
			this.rating1.ShapeOffFillColor = System.Drawing.Color.DarkGray;
			this.rating1.ShapeOnEdgeColor = System.Drawing.Color.DimGray;
			this.rating1.ShapeOnEdgeWidth = 1;
			this.rating1.ShapeOnFillColor = System.Drawing.Color.Gold;
			this.rating1.ShapeSelEdgeColor = System.Drawing.Color.Orchid;
			this.rating1.ShapeSelEdgeWidth = 2;
			this.rating1.Size = new System.Drawing.Size(83, 22);
			this.rating1.Spacing = -1;
			this.rating1.TabIndex = 2;
			this.rating1.PointsClicked += new CustomControls.Rating.PointsClickedDelegate(this.rating1_PointsClicked);
			// 
			// tagCombo
			// 
			this.tagCombo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.tagCombo.IntegralHeight = false;
			this.tagCombo.ItemHeight = 13;
			this.tagCombo.Location = new System.Drawing.Point(296, 0);
			this.tagCombo.Name = "tagCombo";
			this.tagCombo.Size = new System.Drawing.Size(88, 21);
			this.tagCombo.Sorted = true;
			this.tagCombo.TabIndex = 3;
			this.tagCombo.SelectionChangeCommitted += new System.EventHandler(this.tagCombo_SelectionChangeCommitted);
			this.tagCombo.DropDown += new System.EventHandler(this.tagCombo_DropDown);
			this.tagCombo.Validated += new System.EventHandler(this.tagCombo_Validated);
			this.tagCombo.Enter += new System.EventHandler(this.childControl_Enter);
			this.tagCombo.Leave += new System.EventHandler(this.childControl_Leave);
			// 
			// nameBox
			// 
			this.nameBox.AutoSize = false;
			this.nameBox.BackColor = System.Drawing.SystemColors.Window;
			this.nameBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.nameBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.nameBox.Location = new System.Drawing.Point(384, 0);
			this.nameBox.Name = "nameBox";
			this.nameBox.Size = new System.Drawing.Size(120, 20);
			this.nameBox.TabIndex = 4;
			this.nameBox.Text = "";
			this.nameBox.Validated += new System.EventHandler(this.nameBox_Validated);
			this.nameBox.Enter += new System.EventHandler(this.childControl_Enter);
			this.nameBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.nameBox_KeyPress);
			this.nameBox.Leave += new System.EventHandler(this.childControl_Leave);
			// 
			// toolbarCommandsMenu
			// 
			this.toolbarCommandsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.launchMenuItem,
																								 this.menuItem9,
																								 this.clearHistoryMenuItem,
																								 this.helpMenuItem,
																								 this.menuItem1,
																								 this.registerMenuItem,
																								 this.aboutMenuItem});
			// 
			// launchMenuItem
			// 
			this.launchMenuItem.Index = 0;
			this.launchMenuItem.Text = "Launch Peer>Mark";
			this.launchMenuItem.Click += new System.EventHandler(this.launchMenuItem_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 1;
			this.menuItem9.Text = "-";
			// 
			// clearHistoryMenuItem
			// 
			this.clearHistoryMenuItem.Index = 2;
			this.clearHistoryMenuItem.Text = "Clear Unranked Bookmarks";
			this.clearHistoryMenuItem.Click += new System.EventHandler(this.clearHistoryMenuItem_Click);
			// 
			// helpMenuItem
			// 
			this.helpMenuItem.Index = 3;
			this.helpMenuItem.Text = "Help";
			this.helpMenuItem.Click += new System.EventHandler(this.helpMenuItem_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 4;
			this.menuItem1.Text = "-";
			// 
			// registerMenuItem
			// 
			this.registerMenuItem.Index = 5;
			this.registerMenuItem.Text = "Register Peer>Mark";
			this.registerMenuItem.Click += new System.EventHandler(this.registerMenuItem_Click);
			// 
			// aboutMenuItem
			// 
			this.aboutMenuItem.Index = 6;
			this.aboutMenuItem.Text = "About Peer>Mark";
			this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
			// 
			// helpProvider1
			// 
			this.helpProvider1.HelpNamespace = "help_mark.chm";
			// 
			// toolBar1
			// 
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.AutoSize = false;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.peerButton});
			this.toolBar1.ButtonSize = new System.Drawing.Size(78, 18);
			this.toolBar1.Cursor = System.Windows.Forms.Cursors.Default;
			this.toolBar1.Divider = false;
			this.toolBar1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.toolBar1.ImageList = this.toolbar1ImageList;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(99, 22);
			this.toolBar1.TabIndex = 0;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// peerButton
			// 
			this.peerButton.DropDownMenu = this.toolbarCommandsMenu;
			this.peerButton.ImageIndex = 0;
			this.peerButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.peerButton.ToolTipText = "Peer>Mark Options";
			// 
			// toolbar1ImageList
			// 
			this.toolbar1ImageList.ImageSize = new System.Drawing.Size(77, 16);
			this.toolbar1ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("toolbar1ImageList.ImageStream")));
			this.toolbar1ImageList.TransparentColor = System.Drawing.Color.White;
			// 
			// toolbar2ImageList
			// 
			this.toolbar2ImageList.ImageSize = new System.Drawing.Size(16, 16);
			this.toolbar2ImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("toolbar2ImageList.ImageStream")));
			this.toolbar2ImageList.TransparentColor = System.Drawing.Color.Red;
			// 
			// toolBar2
			// 
			this.toolBar2.AllowDrop = true;
			this.toolBar2.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar2.AutoSize = false;
			this.toolBar2.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.historyButton,
																						this.oftenButton,
																						this.separator1,
																						this.deleteButton});
			this.toolBar2.ButtonSize = new System.Drawing.Size(16, 18);
			this.toolBar2.Cursor = System.Windows.Forms.Cursors.Default;
			this.toolBar2.Divider = false;
			this.toolBar2.Dock = System.Windows.Forms.DockStyle.None;
			this.toolBar2.DropDownArrows = true;
			this.toolBar2.ImageList = this.toolbar2ImageList;
			this.toolBar2.Location = new System.Drawing.Point(99, 0);
			this.toolBar2.Name = "toolBar2";
			this.toolBar2.ShowToolTips = true;
			this.toolBar2.Size = new System.Drawing.Size(106, 22);
			this.toolBar2.TabIndex = 5;
			this.toolBar2.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar2_ButtonClick_1);
			// 
			// historyButton
			// 
			this.historyButton.DropDownMenu = this.historySearchMenu;
			this.historyButton.ImageIndex = 0;
			this.historyButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.historyButton.Tag = "";
			this.historyButton.ToolTipText = "Visited sites ordered by time";
			// 
			// historySearchMenu
			// 
			this.historySearchMenu.Popup += new System.EventHandler(this.historySearchMenu_Popup);
			// 
			// oftenButton
			// 
			this.oftenButton.DropDownMenu = this.frequencySearchMenu;
			this.oftenButton.ImageIndex = 2;
			this.oftenButton.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.oftenButton.Tag = "";
			this.oftenButton.ToolTipText = "Most often used";
			// 
			// frequencySearchMenu
			// 
			this.frequencySearchMenu.Popup += new System.EventHandler(this.frequencySearchMenu_Popup);
			// 
			// separator1
			// 
			this.separator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// deleteButton
			// 
			this.deleteButton.ImageIndex = 4;
			this.deleteButton.ToolTipText = "Remove ranking";
			// 
			// ToolbarControl
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.toolBar2);
			this.Controls.Add(this.nameBox);
			this.Controls.Add(this.tagCombo);
			this.Controls.Add(this.rating1);
			this.Controls.Add(this.toolBar1);
			this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.TableOfContents);
			this.MaxSize = new System.Drawing.Size(509, 22);
			this.MinSize = new System.Drawing.Size(509, 22);
			this.Name = "ToolbarControl";
			this.helpProvider1.SetShowHelp(this, true);
			this.Size = new System.Drawing.Size(509, 22);
			this.Load += new System.EventHandler(this.ToolbarControl_Load);
			this.ResumeLayout(false);
		}
		#endregion


		/// <summary>
		/// Acts only while a page is loading (ready state neither uninitialized nor complete) and
		/// no record matched. It resets the controls and proposes a name from the new title, so a
		/// stored record's name is never overwritten here.
		/// </summary>
		private void titleChange( string newTitle ) {
			string readyState = Explorer.ReadyState.ToString(); 
			if( !readyState.Equals("READYSTATE_UNINITIALIZED") 
				&& !readyState.Equals("READYSTATE_COMPLETE") 
				&& !this.foundMatchingUri ) {
				this.UpdateToolbar();
				this.nameBox.Text = DocPeer.GetNameFromTitle( newTitle );
			}
		}

		
		/// <summary>
		/// Ignores frame navigations. For the top-level page it clears the per-page state, disables
		/// the inputs with a wait cursor until ProcessCompleteDocument enables them, and shows the
		/// stored record at once if the normalized URL matches one.
		/// </summary>
		private void beforeNavigate( object pDisp, ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers, ref bool Cancel ) {
			SHDocVw.WebBrowser wb = (SHDocVw.WebBrowser)pDisp;
			if( !wb.TopLevelContainer ) return;
			
			this.navigateError = false;
			this.foundMatchingUri = false;
			
			this.docid = 0;
			this.watchForDatabaseChangesEnabled = false;
			
			this.rating1.Enabled = false;
			this.rating1.Cursor = Cursors.WaitCursor;
			this.tagCombo.Enabled = false;
			this.tagCombo.Cursor = Cursors.WaitCursor;
			this.nameBox.Enabled = false;
			this.nameBox.Cursor = Cursors.WaitCursor;
			this.deleteButton.Enabled = false;
			
			// Icon 3 marks the disabled delete button; ProcessCompleteDocument restores icon 4.
			this.deleteButton.ImageIndex = 3;
			this.documents.Clear();

			String uri = DocPeer.NormalizeUri((String)URL);
			try {
				Doc doc = DocPeer.LoadByUri( this.model.Connection, uri );
				if ( doc != null ) {
					this.docid = doc.Id;
					this.foundMatchingUri = true;
				}
				this.UpdateToolbar();
			}
			catch (Exception) {
				if ( this.model.Connection.TransactionCount > 0 ) {
					this.model.Connection.rollback();
				}
			}
		}


		private void Explorer_NavigateError( object pDisp, ref object URL, ref object Frame, ref object StatusCode, ref bool Cancel ) {
			navigateError = true;
		}


		/// <summary>
		/// Clears foundMatchingUri so the browser's current URL is looked up again, as the database
		/// switch in WatchForMailBox needs.
		/// </summary>
		private void ProcessCompleteDocument() {
			SHDocVw.WebBrowser wb = Explorer;
			String url = wb.LocationURL;
			foundMatchingUri = false;
			this.ProcessCompleteDocument( wb, url );
		}

		/// <summary>
		/// Every http or https document is collected, frames included, before child frames return.
		/// Only the top-level pass enables the controls, creates or updates the record, refreshes
		/// the display and clears the collection.
		/// </summary>
		private void ProcessCompleteDocument( SHDocVw.WebBrowser wb, string url ) {
			// cancel non-http
			if( !url.StartsWith("http") )
				return;
			
			// collect docs for search word analyzing
			this.documents.Add( wb.Document );
			
			// do not process child frames
			if( !wb.TopLevelContainer ) return;
			
			this.rating1.Enabled = true;
			this.rating1.Cursor = Cursors.Default;
			this.tagCombo.Enabled = true;
			this.tagCombo.Cursor = Cursors.Default;
			this.nameBox.Enabled = true;
			this.nameBox.Cursor = Cursors.Default;
			this.deleteButton.Enabled = true;

			this.deleteButton.ImageIndex = 4;
			
			try {
				Doc doc = null;
				
				// Looked up again by the completed URL, which may differ from the URL given to
				// beforeNavigate.
				if( !this.foundMatchingUri ) {
					doc = DocPeer.LoadByUri( this.model.Connection, DocPeer.NormalizeUri( url ) );
					if ( doc != null ) {
						this.docid = doc.Id;
						this.foundMatchingUri = true;
					}
				}
				
				// A new record starts with rank 0, one use, the combo's current tag and a name
				// taken from the page title.
				if( !this.foundMatchingUri ) {
					string title = null;
					try {	// work around IE 64k URL limit
						title = ((mshtml.IHTMLDocument2)this.Explorer.Document).title;
					} catch (Exception ) {
						title = "No Title";
					}
					String name = DocPeer.GetNameFromTitle( title );
					doc = new Doc();
					doc.LastUsed = DateTime.Now;
					doc.Name = name;
					doc.Note = null;
					doc.Description = null;
					doc.Rank = 0;
					doc.Status = Doc.STATUS_OK.ToString();
					if ( this.tagCombo.Text == null ) {
						doc.Tag = "";
					}
					else {
						doc.Tag = this.tagCombo.Text;
					}
					doc.TimesUsed = 1;
					doc.Uri = DocPeer.NormalizeUri( url );
					
					// The optional purge and the insert share one transaction, so a failure rolls
					// back both.
					this.model.Connection.beginTransaction();
					if ( PropertyPeer.GetInteger( this.model.Connection, "history.days", 1 ) <= 0 ) {	// days <= 0 means immediately remove unrated bookmarks
						DocPeer.DeleteUnratedOlderThan( this.model.Connection, -9999 );	
					}
					DocPeerBase.Insert( this.model.Connection, doc );
					this.model.Connection.commit();

					// doc.Id is read after Insert.
					this.docid = doc.Id;
					this.foundMatchingUri = true;

					try {
						// Search words are extracted only when a record is first created.
						this.UpdateSearchWords( );
					} catch (Exception) {}
				} 
				else {
					doc = DocPeerBase.Load( this.model.Connection, this.docid );
					if ( doc != null ) {
						this.model.Connection.beginTransaction();
						// The decayed use count plus one, so a decayed count of 3 becomes 4.
						doc.TimesUsed = GraphicsUtil.Decay( doc.TimesUsed, doc.LastUsed ) + 1;
						doc.LastUsed = DateTime.Now;
						doc.Status = Doc.STATUS_OK.ToString();
						DocPeerBase.Update( this.model.Connection, doc );
						this.model.Connection.commit();
					}
				}
				
				// Repaint with an image of the page
				try {
					this.UpdateToolbar();
				} catch (Exception)	{}

				if( doc != null ) {
					try {
						Image image = DocPeerBase.LoadImage( this.model.Connection, this.docid );
						if ( image == null ) {
							// A background thread, so the capture does not keep the process alive.
							Thread banner = new Thread( new ThreadStart( UpdateBanner ) );
							banner.IsBackground = true;
							banner.Start();
						} else {
							image.Dispose();
						}
					} catch (Exception) {}

					try {
						this.SignalDatabaseChange();
					} catch (Exception) {}
				}
			}
			catch (Exception) {
				if ( this.model.Connection.TransactionCount > 0 ) {
					this.model.Connection.rollback();
				}
			}
			finally {
				// Runs on success and on failure alike, so each top-level pass starts the next
				// page with an empty collection.
				this.documents.Clear();
			}
			
			// Re-enabled even after a failure, so later change messages refresh the controls
			// again.
			this.watchForDatabaseChangesEnabled = true;
		}

		
		/// <summary>
		/// If pDisp is not a WebBrowser or uri is not a string, the document is skipped.
		/// </summary>
		private void documentComplete( object pDisp, ref object uri ) {
			if( this.navigateError ) return;
			
			string url = null;
			SHDocVw.WebBrowser wb = null;
			
			try {
				wb = (SHDocVw.WebBrowser) pDisp;
			} catch (Exception) {
				return;
			}
			
			try {
				url = (string)uri;
			} catch (Exception) {
				return;
			}
			
			this.ProcessCompleteDocument( wb, url );
		}


		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
			if( e.Button == this.toolBar1.Buttons[0] ) {
				this.LaunchMiveLin("search");
			}
		}
		
		/// <summary>
		/// Stores the clicked points as the rank and notifies other windows; nothing happens when
		/// docid has no record.
		/// </summary>
		private void rating1_PointsClicked( object sender, CustomControls.Rating.PointsChangedEventArgs args ) {
			Doc doc = DocPeerBase.Load( this.model.Connection, this.docid );
			if ( doc != null ) {
				doc.Rank = args.NewPoints;
				this.model.Connection.beginTransaction();
				DocPeerBase.Update( this.model.Connection, doc );
				this.model.Connection.commit();
				this.SignalDatabaseChange();
			}
		}

		/// <summary>
		/// Writes and broadcasts only when the tag differs, so repeated commit and validation
		/// events do not cause extra updates.
		/// </summary>
		private void UpdateTag( String newTag ) {
			Doc doc = DocPeerBase.Load( this.model.Connection, this.docid );
			if ( doc != null ) {
				if ( !doc.Tag.Equals( newTag ) ) {
					doc.Tag = newTag;
					this.model.Connection.beginTransaction();
					DocPeerBase.Update( this.model.Connection, doc );
					this.model.Connection.commit();
					this.SignalDatabaseChange();
				}
			}
		}

		private void tagCombo_SelectionChangeCommitted( object sender, EventArgs e )  {
			UpdateTag( (String)this.tagCombo.SelectedItem );
		}

		private void tagCombo_Validated( object sender, EventArgs e ) {
			UpdateTag( this.tagCombo.Text );
		}

		private void tagCombo_DropDown( object sender, System.EventArgs e )
		{
			// The list is rebuilt from the stored distinct tags on every drop-down.
			this.tagCombo.Items.Clear();
			this.tagCombo.Items.AddRange( DocPeer.GetDistinctTags( this.model.Connection ) );
		}

		private void nameBox_KeyPress( object sender, KeyPressEventArgs e ) {
			// Enter moves focus to the tag combo and the key is consumed.
			if ( e.KeyChar == '\r' ) {
				this.tagCombo.Focus();
				e.Handled = true;
			}
		}

		private void nameBox_Validated( object sender, EventArgs e ) {
			Doc doc = DocPeerBase.Load( this.model.Connection, this.docid );
			// An empty name is never stored, and an unchanged name is not written.
			if (!this.nameBox.Text.Equals("") && doc != null && !doc.Name.Equals(this.nameBox.Text)) {
				doc.Name = this.nameBox.Text;
				this.model.Connection.beginTransaction();
				DocPeerBase.Update( this.model.Connection, doc );
				this.model.Connection.commit();
				this.SignalDatabaseChange();
			}
		}

		private void launchMenuItem_Click(object sender, System.EventArgs e) {
			this.LaunchMiveLin("search");
		}

		private void helpMenuItem_Click(object sender, System.EventArgs e) {
			String helpPath = PathTool.GetPath("helpfile", "help_mark.chm");
			Help.ShowHelp(this, helpPath);
		}

		
		private void childControl_Enter(object sender, System.EventArgs e)
		{
			// A child control's focus change is reported as the band's own focus change.
			this.OnGotFocus( e );
		}

		private void childControl_Leave(object sender, System.EventArgs e)
		{
			this.OnLostFocus( e );
		}

		/// <summary>
		/// Applies Backspace to whichever text control has focus. With no selection it deletes the
		/// character before the caret: caret 5 in "hello!" removes index 4, giving "hell!" with the
		/// caret at 4. With a selection it removes the selection and puts the caret at its start;
		/// at position 0 with no selection the text is unchanged.
		/// </summary>
		private void ToolbarControl_BackSpaceDown( object sender ) {
			if( this.nameBox.ContainsFocus ) {
				int oldSelStart = this.nameBox.SelectionStart;
				int selLength = this.nameBox.SelectionLength;
				if ( selLength == 0 && oldSelStart > 0 ) {
					this.nameBox.Text = this.nameBox.Text.Remove( --oldSelStart, 1 );
				}
				else if( selLength > 0 ) {
					this.nameBox.Text = this.nameBox.Text.Remove( oldSelStart, selLength );
				}
				// Setting Text resets the caret, so the computed position is restored here.
				this.nameBox.SelectionStart = oldSelStart;
				this.nameBox.SelectionLength = 0;
			}
			else if ( this.tagCombo.ContainsFocus ) {
				int oldSelStart = this.tagCombo.SelectionStart;
				int selLength = this.tagCombo.SelectionLength;
				if ( selLength == 0 && oldSelStart > 0 ) {
					this.tagCombo.Text = this.tagCombo.Text.Remove( --oldSelStart, 1 );
				}
				else if( selLength > 0 ) {
					this.tagCombo.Text = this.tagCombo.Text.Remove( oldSelStart, selLength );
				}
				this.tagCombo.SelectionStart = oldSelStart;
				this.tagCombo.SelectionLength = 0;
			}
		}

		/// <summary>
		/// A "mode:" value launches with the rest of the string ("mode:history" gives "history");
		/// other values navigate the browser. An unmapped sender launches search mode.
		/// </summary>
		private void searchMenuUrlClicked(object sender, System.EventArgs e) {
			if ( this.menuToDocMap.Contains( sender ) ) {
				String uri = (String)this.menuToDocMap[sender];
				if ( uri.StartsWith("mode:") ) {
					LaunchMiveLin( uri.Substring(5) );
				}
				else {
					SHDocVw.WebBrowserClass wb = this.Explorer;
					object obj = new object();
					wb.Navigate( uri, ref obj, ref obj, ref obj, ref obj );
				}
			} 
			else {
				LaunchMiveLin("search");
			}
			// Both menus and the map are emptied after every click; the popup handlers rebuild
			// them.
			this.historySearchMenu.MenuItems.Clear();
			this.frequencySearchMenu.MenuItems.Clear();
			this.menuToDocMap.Clear();
		}

        private void registerMenuItem_Click(object sender, EventArgs e)
        {
			RegistrationForm dialog = new RegistrationForm();
			dialog.ShowDialog( this );
		}

		private void aboutMenuItem_Click(object sender, EventArgs e)
		{
			AboutForm dialog = new AboutForm();
			dialog.ShowDialog( this );
		}

		private void clearHistoryMenuItem_Click(object sender, System.EventArgs e)
		{
			this.ClearHistory();
		}

		/// <summary>
		/// The delete button zeroes both the displayed rating and the stored rank. A click on the
		/// history or frequency button face opens its menu below the button.
		/// </summary>
		private void toolBar2_ButtonClick_1(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
			if( e.Button == this.deleteButton ) {
				this.rating1.Points = 0;
				Doc doc = DocPeerBase.Load( this.model.Connection, this.docid );
				if ( doc != null ) {
					doc.Rank = 0;
					this.model.Connection.beginTransaction();
					DocPeerBase.Update( this.model.Connection, doc );
					this.model.Connection.commit();
					this.SignalDatabaseChange();
				}
			} 
			else if ( e.Button.Equals( historyButton ) ) {
				historySearchMenu.Show( toolBar2, new Point( historyButton.Rectangle.Left, historyButton.Rectangle.Bottom ) );
			}
			else if ( e.Button.Equals( oftenButton ) ) {
				frequencySearchMenu.Show( toolBar2, new Point( oftenButton.Rectangle.Left, oftenButton.Rectangle.Bottom ) );			
			}
		}

		/// <summary>
		/// Lists the 30 most recent records. Clearing the whole map first means only the open
		/// menu's items resolve to targets.
		/// </summary>
		private void historySearchMenu_Popup(object sender, System.EventArgs e) {
			int RECENT_MENU_ENTRIES = 30;
			this.menuToDocMap.Clear();
			IList list = DocPeer.ListTopHistory( this.model.Connection, RECENT_MENU_ENTRIES );
			BuildSearchMenuItem( list, this.historySearchMenu, "history" );
		}

		/// <summary>
		/// Lists the 30 most used records, built the same way as the history menu.
		/// </summary>
		private void frequencySearchMenu_Popup(object sender, System.EventArgs e) {
			int freq_menu_entries = 30;
			this.menuToDocMap.Clear();
			IList list = DocPeer.ListTopUsed( this.model.Connection, freq_menu_entries );
			BuildSearchMenuItem( list, this.frequencySearchMenu, "frequency" );
		}
	}
}
