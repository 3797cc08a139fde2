using System;
using System.IO;                                    // File.Exists, StreamReader
using System.Collections;                           // ArrayList
using System.Collections.Specialized;               // ListDictionary
using System.Windows.Forms;							// MessageBox, Control
using System.Threading;								// Thread, ThreadStart
using Microsoft.Win32;                              // SystemEvents

using Util;                                         // PathTool, ISearchRank, Importer, IWordFilter, SimpleWordFilter
using CustomControls;
using ThreadMessaging;
using MiveLinDomain;
using MiveLinDomain.Database;                      // ConvertTool


namespace Client {
	public class Controller : IComparer {
		private struct SortRecord {
			public long id;
			public int listPosition;
			public ISearchRank searchRank;
		} // struct SortRecord

		public delegate void DatabaseChangedDelegate();
		public event DisplayModeChangedDelegate DisplayModeChanged;
		public delegate void DisplayModeChangedDelegate();

		private string myMailBoxName = "";
		private ProcessMailBox myMailBox;
		private object needUriListUpdateLock = new object();
		private bool needUriListUpdate = false;
	    
		private string filterTag = "";
		private IWordFilter wordFilter;
	    private Model model;

		private UriList uriList;
		private PackageListView packageListView;
		private BookmarkPanel bookmarkPanel;
		private PackagePanel packagePanel;

		private UriListSortMode sortMode = UriListSortMode.NAME;
		private UriListSortDirection sortDirection = UriListSortDirection.NORMAL;

		public Controller(Model model, UriList uriList, PackageListView packageListView, BookmarkPanel bookmarkPanel, PackagePanel packagePanel, IntPtr mainWindowHandle) {
			// The mailbox is named after the main window handle. Other windows reach this one by
			// enumerating windows and opening a mailbox with that handle's string.
			// SignalDatabaseChange relies on the same name to skip this window.
			this.myMailBoxName = mainWindowHandle.ToString();
			this.myMailBox = new ProcessMailBox(myMailBoxName, 1024);

			this.wordFilter = new SimpleWordFilter(model);
	        this.model = model;
			
			this.uriList = uriList;
			uriList.ItemChanged += new ItemChangedDelegate(uriList_ItemChanged);
			uriList.HyperlinkClicked += new HyperlinkDelegate(uriList_HyperlinkClicked);
			uriList.SelectedIndexChanged += new EventHandler(uriList_SelectedIndexChanged);
			uriList.Resize += new EventHandler(uriList_Resize);

			this.packageListView = packageListView;
			packageListView.PackageChanged += new PackageChangedDelegate(listView_PackageChanged);
			packageListView.PackageDeleted += new PackageDeletedDelegate(listView_PackageDeleted);
			packageListView.DropOnPackageIcon += new DropOnPackageDelegate(packageListView_DropOnPackageIcon);
			packageListView.SelectedIndexChanged += new EventHandler(listView_SelectedIndexChanged);

			this.bookmarkPanel = bookmarkPanel;
			bookmarkPanel.BookmarkNameChanged += new BookmarkDetailChangedDelegate(bookmarkPanel_BookmarkChanged);
			bookmarkPanel.BookmarkUriChanged += new BookmarkDetailChangedDelegate(bookmarkPanel_BookmarkChanged);
			bookmarkPanel.BookmarkRankChanged += new BookmarkDetailChangedDelegate(bookmarkPanel_BookmarkChanged);
			bookmarkPanel.BookmarkTagChanged += new BookmarkDetailChangedDelegate(bookmarkPanel_BookmarkChanged);
			bookmarkPanel.BookmarkNoteChanged += new BookmarkDetailChangedDelegate(bookmarkPanel_BookmarkChanged);

			this.packagePanel = packagePanel;
			packagePanel.PackageMessageChanged += new PackagesDetailChangedDelegate(packagePanel_PackageChanged);
			packagePanel.PackageNameChanged += new PackagesDetailChangedDelegate(packagePanel_PackageChanged);

			// The list-update and mailbox threads are background threads, so they do not keep the
			// process alive after the main window closes.
			Thread updateInBackground = new Thread(new ThreadStart(this.BackgroundUpdateUriList));
			updateInBackground.IsBackground = true;
			updateInBackground.Priority = ThreadPriority.BelowNormal;
			updateInBackground.Name = "BackgroundUpdateUriList";
			updateInBackground.Start();

			Thread mailBoxMonitor = new Thread(new ThreadStart(this.WatchForMailBox));
			mailBoxMonitor.IsBackground = true;
			mailBoxMonitor.Priority = ThreadPriority.Normal;
			mailBoxMonitor.Name = "WatchForMailBox";
			mailBoxMonitor.Start();
		} // Controller()

		public void Dispose() {
			myMailBox.Dispose();
		} // Dispose()

		public string FilterTag {
			get { return this.filterTag; }
			set {
				// Rebuilding happens only when the tag actually changes. The rebuild runs
				// synchronously on the calling thread.
				if(!this.filterTag.Equals(value)) {
					this.filterTag = value;
					this.UpdateUriList();
				}
			} // set
		} // FilterTag property

		public string FilterString {
			get { return this.wordFilter.FilterString; }
			set {
				// The setter never rebuilds the list itself. It only raises the flag under the
				// same lock the background thread waits on, and pulses that thread when the filter
				// really changed.
				lock(needUriListUpdateLock) {
					if(this.wordFilter.Update(value)) {
						this.needUriListUpdate = true;
						Monitor.PulseAll(needUriListUpdateLock);
					}
				}
			} // set
		} // FilterString property

		public UriListSortMode SortMode {
			get { return this.sortMode; }
			set {
				if(this.sortMode != value) {
					this.sortMode = value;
				}
			} // set
		} // SortMode property

		public UriListSortDirection SortDirection {
			get { return this.sortDirection; }
			set {
				if(this.sortDirection != value) {
					this.sortDirection = value;
				}
			} // set
		} // SortDirection property

		private string GenerateOrderByClause() {
			string orderByClause = "order by ";

			string sortDirectionStr;
			string reverseSortDirectionStr;
			if(this.sortDirection == UriListSortDirection.NORMAL) {
				sortDirectionStr = "asc";
				reverseSortDirectionStr = "desc";
			} else {
				sortDirectionStr = "desc";
				reverseSortDirectionStr = "asc";
			}
			switch(this.sortMode) {
				case UriListSortMode.RATING:
					// Rating, history and frequency use the reverse direction so that NORMAL puts
					// the highest rank, the most recent use or the most frequent use first. Name
					// and uri use NORMAL as ascending.
					orderByClause += "rank " + reverseSortDirectionStr;
					break;
				case UriListSortMode.HISTORY:
					orderByClause += "lastUsed " + reverseSortDirectionStr;
					break;
				case UriListSortMode.FREQUENCY:
					orderByClause += "decay(timesUsed, lastUsed) " + reverseSortDirectionStr;
					break;
				case UriListSortMode.NAME:
					orderByClause += "name " + sortDirectionStr;
					break;
				case UriListSortMode.URI:
					orderByClause += "uri " + sortDirectionStr;
					break;
			} // switch
			// The second component of the sort is name.
			orderByClause += ", name";

			return orderByClause;
		} // GenerateOrderByClause()

        public void ClearHistory() {
            // Deletion runs in its own transaction. Afterwards the list and panel are refreshed
            // and other windows are notified.
            model.Connection.beginTransaction();
            MiveLinDomain.DocPeer.DeleteUnratedOlderThan(model.Connection, -999999);
            model.Connection.commit();
            this.UpdateUriList();
            this.UpdateBookmarkPanel();
            this.SignalDatabaseChange();
        } // ClearHistory()

		public void UpdateAll() {
			this.UpdateBookmarkPanel();
			this.UpdatePackagePanel();
			this.UpdatePackageListView();
			this.UpdateUriList();
		}

		private void UpdateDisplayModeInterface() {
			if(this.DisplayModeChanged != null) {
				this.DisplayModeChanged();
			}
		} // UpdateDisplayModeInterface()

		/// <summary>
		/// Runs forever on a background thread and reads messages of the form "type:content" sent
		/// by other windows to this window's mailbox.
		/// </summary>
		private void WatchForMailBox() {
			EnumWindowsItem myWindow = new EnumWindowsItem(new IntPtr(Convert.ToInt32(this.myMailBoxName)));
			DatabaseChangedDelegate updateAllMethod = new DatabaseChangedDelegate(this.UpdateAll);
			DisplayModeChangedDelegate displayModeChangedMethod = new DisplayModeChangedDelegate(this.UpdateDisplayModeInterface);
			while(true) {
				try {
					string content = (string)myMailBox.Content;
					// The split is limited to two parts, so content may itself contain colons. A
					// message without a colon is ignored.
					string[] words = content.Split(":".ToCharArray(), 2);
					if(words == null || words.Length != 2) {
						continue;
					}
					string messageType = words[0].Trim().ToLower();
					string messageContent = words[1];
					if(messageType.Equals("launch")) {
						string launchAction = messageContent.Trim().ToLower();
						try {
							if(launchAction.Equals("frequency")) {
								// The controls are changed, and the display-mode and list updates
								// made, on the UI thread, because this loop runs off the UI thread.
								this.uriList.BeginInvoke(new MethodInvoker(delegate {
									this.uriList.DisplaySubMode = UriListDisplaySubMode.FREQUENCY;
									this.SortMode = UriListSortMode.FREQUENCY;
									this.SortDirection = UriListSortDirection.NORMAL;
									this.FilterString = "";
									this.FilterTag = "";
									this.packageListView.SelectedItems.Clear();
								}));
								this.uriList.BeginInvoke(displayModeChangedMethod);
								this.uriList.BeginInvoke(updateAllMethod);
							} else if(launchAction.Equals("history")) {
								this.uriList.BeginInvoke(new MethodInvoker(delegate {
									this.uriList.DisplaySubMode = UriListDisplaySubMode.HISTORY;
									this.SortMode = UriListSortMode.HISTORY;
									this.SortDirection = UriListSortDirection.NORMAL;
									this.FilterString = "";
									this.FilterTag = "";
									this.packageListView.SelectedItems.Clear();
								}));
								this.uriList.BeginInvoke(displayModeChangedMethod);
								this.uriList.BeginInvoke(updateAllMethod);
							} else if(launchAction.Equals("search")) {
								; // NO-OP
							} // if-else-if
						} catch(Exception ex) {
							MessageBox.Show("Exception caught in WatchForMailBox: " + ex.Message);
						} // finally
					} else if(messageType.Equals("database-change")) {
						try {
							this.uriList.BeginInvoke(updateAllMethod);
						} catch(Exception ex) {
							MessageBox.Show("Exception caught in WatchForMailBox: " + ex.Message);
						} // finally
					} else if(messageType.Equals("switch-database")) {
						// NO-OP : Forces wait to end, so database files can be deleted or changed.
					} else if(messageType.Equals("import")) {
						string databaseFilename = messageContent.Trim();
						if(File.Exists(databaseFilename)) {
							string schemaFilename = PathTool.GetPath("mivelin.schemafile", "clientSchema.sql");
							string myDatabaseFilename = PathTool.GetPath("mivelin.databasefile", "mivelin.db");
							try {
								// The import opens its own Model on the configured database file
								// rather than reusing this.model. It is disposed once the import
								// finishes or fails.
								Model model = new Model(schemaFilename, myDatabaseFilename);
								try {
									Importer importer = new Importer(model);
									using(StreamReader stream = new StreamReader(databaseFilename)) {
										importer.Import(stream);
									}
									this.uriList.BeginInvoke(updateAllMethod);
									MessageBox.Show("Import complete", "Bookmark Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
								} catch(Exception ex) {
									MessageBox.Show("Exception caught in WatchForMailBox: " + ex.Message);
								}
								model.Dispose();
							} catch(Exception ex) {
								MessageBox.Show("Exception caught in WatchForMailBox: " + ex.Message);
							} // finally
						} // if
					} // if-if-else
				} catch(Exception) {
					// NO-OP
				} // finally
			}
		} // WatchForMailBox()

		/// <summary>
		/// Keeps a record if its doc is in any of the selected packages, not all of them. With no
		/// selection the list is returned unchanged.
		/// </summary>
		private ArrayList ApplyPackageFilter(ArrayList list) {
			// If there are no packages selected, do not apply filter
			if(packageListView.SelectedItems.Count == 0) {
				return list;
			} // if

			// Create list of selected package ids.
			IList packageIds = new ArrayList();
			foreach(ListViewItem item in packageListView.SelectedItems) {
				packageIds.Add(item.Tag);
			} // foreach

			// Get dictionary of <docId, packageCount> containing the number of packages each doc is in
			IDictionary packageDocIdCount = PackageListPeer.GetDocIdsInPackages(model.Connection, packageIds);

			// Only keep ids of docs that are in the selected packages
			ArrayList keepList = new ArrayList();
			foreach(SortRecord record in list) {
				if(packageDocIdCount.Contains(record.id)) {
					keepList.Add(record);
				} // if
			} // foreach
			return keepList;
		} // ApplyPackageFilter()

		/// <summary>
		/// Drops records whose search rank counts no matching words.
		/// </summary>
		private ArrayList ApplyRankFilter(ArrayList list) {
			ArrayList keepList = new ArrayList();
			foreach(SortRecord record in list) {
				if(record.searchRank.Count > 0) {
					keepList.Add(record);
				} // if
			} // foreach
			return keepList;
		} // ApplyRankFilter()

		/// <summary>
		/// Used only when no word or package filter is on. The caption goes at the top of the list.
		/// </summary>
		private void InsertFilterTagDividers() {
			// If not filtering by tag, do not insert divider
			if(this.filterTag.Equals("")) {
				return;
			} // if
			this.uriList.Items.Insert(0, "'" + this.filterTag + "' Bookmarks");
		} // InsertFilterTagDiver()

		private void InsertPackageFilterDividers() {
			// If no packages are selected, then do not insert filter divider
			if(this.packageListView.SelectedItems.Count == 0) {
				return;
			}
			string prefix;
			if(this.filterTag.Equals("")) {
				prefix = "";
			} else {
				prefix = "'" + this.filterTag + "' ";
			}
			if(this.packageListView.SelectedItems.Count == 1) {
				ListViewItem listItem = this.packageListView.SelectedItems[0];
				Package package = (Package)listItem.Tag;
				// The caption is prefixed with the tag when a tag filter is also active.
				this.uriList.Items.Insert(0, prefix + "Bookmarks contained in package '" + package.Name + "'");
			} else {
				this.uriList.Items.Insert(0, prefix  + "Bookmarks contained in " + 
					this.packageListView.SelectedItems.Count + " selected packages");
			} // if-else
		} // InsertPackageFilterDivider()

		// This method assumes that this.uriList.Items contains a list of ids. 
		// Dividers are inserted such that they mark a change in the number of 
		// matching search words from above to below.
		private void InsertSearchWordFilterDividers() {
			// Locate first id
			int index = 0;
			// Skips any captions already at the top to reach the first bookmark id (a long).
			for(; index < this.uriList.Items.Count; index++) {
				if(this.uriList.Items[index] is long) {
					break;
				} // if
			} // for
			// Generate package qualifier suffix
			string packageSuffix;
			if(this.packageListView.SelectedItems.Count == 0) {
				packageSuffix = "";
			} else if(this.packageListView.SelectedItems.Count == 1) {
				ListViewItem listItem = this.packageListView.SelectedItems[0];
				Package package = (Package)listItem.Tag;
				packageSuffix = " in package '" + package.Name + "'";
			} else {
				packageSuffix = " in selected packages";
			} // if-else
			// Generate tag suffix
			string tagSuffix;
			if(filterTag.Equals("")) {
				tagSuffix = "";
			} else {
				tagSuffix = "'" + filterTag + "' ";
			} // if-else

			// There are no ids and filter is on, then insert "no bookmarks found" 
			// and skip loop below.
			if(index >= this.uriList.Items.Count && this.wordFilter.FilterIsOn) {
				this.uriList.Items.Insert(index, "No " + tagSuffix + "bookmarks match the search terms" + packageSuffix);
				index++;
			} else if(index < this.uriList.Items.Count && this.wordFilter.FilterIsOn) {
				int topRank = this.wordFilter.GetRank((long)this.uriList.Items[index]).Count;

				// If the first item does not match all search words, then insert divider
				if(topRank < this.wordFilter.MaxCount) {
					this.uriList.Items.Insert(index, "No " + tagSuffix + "bookmarks match all search terms" + packageSuffix);
					index++;
				}

				// Starting one above the top rank makes the loop below insert a caption before the
				// first bookmark as well.
				int currentRank = topRank + 1;

				// Every insertion moves index forward by one, so the loop continues at the
				// bookmark that caused the caption. ApplyRankFilter has already removed rank-0
				// records, so every rank here is at least 1.
				for(; index < this.uriList.Items.Count; index++) {
					if(this.uriList.Items[index] is long) {
						int rank = this.wordFilter.GetRank((long)this.uriList.Items[index]).Count;
						// Since the displayed list is sorted by rank in descending order, a divider is
						// inserted when the rank is smaller than the rank of the preceding item.
						if(rank < currentRank) {
							if(rank == this.wordFilter.MaxCount) {
								this.uriList.Items.Insert(index, tagSuffix + "Bookmarks matching all search terms" + packageSuffix + "...");
							} else if(rank > 1) {
								this.uriList.Items.Insert(index, tagSuffix + "Bookmarks matching " + (rank) + " search terms" + packageSuffix + "...");
							} else if(rank == 1) {
								this.uriList.Items.Insert(index, tagSuffix + "Bookmarks matching " + (rank) + " search term" + packageSuffix + "...");
							}
							index++;
							currentRank = rank;
						} // if
					} // if
				} // for
			} // if-else-if
		} // InsertSearchWordFilterDivider()

		/// <summary>
		/// Notifies every other matching window (browser frames and this application's windows)
		/// that the database changed. Each send waits at most one second. This window is skipped by
		/// comparing handles with myMailBoxName.
		/// </summary>
		public void SignalDatabaseChange() {
			EnumWindows enumWindows = new EnumWindows();	
			enumWindows.GetWindows();
			foreach(EnumWindowsItem item in enumWindows.Items) {
				if(item.Text != null && item.Text.Length > 0) {
					if(item.ClassName.Equals("IEFrame") || item.Text.Equals("Peer>Mark") || item.Text.StartsWith("Peer>Mark (Free")) {
						if(!(item.Handle.ToString()).Equals(myMailBoxName)) {
							string messageHandle = item.Handle.ToString();
							ProcessMailBox messageBox = new ProcessMailBox(messageHandle, 1024);
							messageBox.SetContent("database-change:none", new TimeSpan(0, 0, 1));
							messageBox.Dispose();
						} // if
					} // if
				} // if
			} // foreach
		} // SignalDatabaseChange()

		/// <summary>
		/// Same window matching as SignalDatabaseChange. The receiving watcher treats the message
		/// only as a wakeup.
		/// </summary>
		public void SignalSwitchDatabase() {
			EnumWindows enumWindows = new EnumWindows();	
			enumWindows.GetWindows();
			foreach(EnumWindowsItem item in enumWindows.Items) {
				if(item.Text != null && item.Text.Length > 0) {
					if(item.ClassName.Equals("IEFrame") || item.Text.Equals("Peer>Mark") || item.Text.StartsWith("Peer>Mark (Free")) {
						if(!(item.Handle.ToString()).Equals(myMailBoxName)) {
							string messageHandle = item.Handle.ToString();
							ProcessMailBox messageBox = new ProcessMailBox(messageHandle, 1024);
							messageBox.SetContent("switch-database:none", new TimeSpan(0, 0, 1));
							messageBox.Dispose();
						} // if
					} // if
				} // if
			} // foreach
		} 

		public void UpdateUriList() {
			lock(this) { 
				// The selection is captured before Items.Clear and restored after the rebuild. Ids
				// that are no longer listed cannot be reselected.
				IList selectedIds = this.uriList.SelectedDocIds;
				this.uriList.SuspendLayout();
				this.uriList.BeginUpdate();
				this.uriList.Items.Clear();
				// "where 1" is always true, so each later condition can simply append " and ...".
				string whereClause = "where 1";
				// Unrated bookmarks (rank 0) are hidden except in history mode when the
				// "history.days" property is above zero. A missing property reads as 1.
				if(this.uriList.DisplaySubMode != UriListDisplaySubMode.HISTORY || MiveLinDomain.PropertyPeer.GetInteger(model.Connection, "history.days", 1) <= 0) {
					whereClause = whereClause + " and rank > 0";
				}
				if(!this.filterTag.Equals("")) {
					whereClause = whereClause + " and tag like " + ConvertTool.toDatabase(this.filterTag);
				}
				whereClause = whereClause + " " + GenerateOrderByClause();
				IList idList = MiveLinDomain.DocPeerBase.ListIds(model.Connection, whereClause);

				// Create a list of records containing the position of the id in the list and its search rank. 
				ArrayList records = new ArrayList(idList.Count);
				int position = 0;
				foreach(long id in idList) {
					SortRecord record = new SortRecord();
					// listPosition keeps the order produced by GenerateOrderByClause, so Compare
					// can fall back to it when search ranks tie.
					record.listPosition = position++;
					record.searchRank = this.wordFilter.GetRank(id);
					record.id = id;
					records.Add(record);
				} // foreach
				idList = null;

				// Reduce record list be removing the ones not in the selected list
				records = ApplyPackageFilter(records);
				// Reduce record list by removing ones with 0 search rank
				records = ApplyRankFilter(records);
				// Sort in terms of search rank, and then the list position
				records.Sort(this);

				// Display the filtered list
				foreach(SortRecord record in records) {
					long id = record.id;
					this.uriList.AddDocId(id);
				} // foreach
				records = null;

				// The divider style is chosen by which filters are active: tag only, packages
				// without words, or words (which include tag and package wording in their
				// captions).
				if(!this.wordFilter.FilterIsOn && this.packageListView.SelectedItems.Count == 0) {
					InsertFilterTagDividers();
				} else if(!this.wordFilter.FilterIsOn) {
					InsertPackageFilterDividers();
				} else {
					InsertSearchWordFilterDividers();
				} // if
				this.uriList.SelectedDocIds = selectedIds;

				this.uriList.EndUpdate();
				this.uriList.ResumeLayout(true);
			} // lock this
		} // UpdateUriList()

		public void UpdatePackageListView() {
			lock(this) {
				// Save the items that are selected
				int count = this.packageListView.SelectedItems.Count;
				ListDictionary selectedPackages = new ListDictionary();
				for(int i = 0; i < count; i++) {
					// Packages are remembered by Id, because the list items are recreated below
					// and the old ListViewItem objects are discarded.
					selectedPackages[((Package)(this.packageListView.SelectedItems[i].Tag)).Id] = 1;
				} // for 
				this.packageListView.SuspendLayout();
				this.packageListView.BeginUpdate();
				this.packageListView.Items.Clear();
				IList list = PackagePeerBase.List(model.Connection, "");
				foreach(Package package in list) {
					packageListView.AddPackage(package);
				}
				// Update all selected items to be selected
				foreach(ListViewItem item in this.packageListView.Items) {
					Package package = (Package)item.Tag;
					if(selectedPackages.Contains(package.Id)) {
						item.Selected = true;
					} // if
				} // foreach
				this.packageListView.EndUpdate();
				this.packageListView.ResumeLayout(true);
			} // lock this
		} // UpdatePackageListView()

		public void UpdateBookmarkPanel() {
			lock(this) {
				IList bookmarks = new ArrayList();
				// Ids whose doc no longer loads are left out of the panel.
				foreach(long id in this.uriList.SelectedDocIds) {
					Doc doc = DocPeerBase.Load(model.Connection, id);
					if(doc != null) {
						bookmarks.Add(doc);
					} // if
				} // foreach
				this.bookmarkPanel.Bookmarks = bookmarks;
			} // lock
		} // UpdateBookmarkPanel()

		public void UpdatePackagePanel() {
			lock(this) {
				IList packages = new ArrayList();
				Package package = null;
				foreach(ListViewItem item in this.packageListView.SelectedItems) {
					long id = ((Package)item.Tag).Id;
					package = PackagePeerBase.Load(model.Connection, id);
					if(package != null) {
						packages.Add(package);
					}
				} // foreach
				this.packagePanel.Packages= packages;

			} // lock this
		} // UpdatePackagePanel()

		/// <summary>
		/// Waits for FilterString changes and coalesces bursts of typing. After a wakeup it sleeps
		/// 200 ms. If another change set the flag again in that time, this pass is skipped and the
		/// next loop iteration picks it up. Only a pause of 200 ms without input triggers a
		/// rebuild.
		/// </summary>
		private void BackgroundUpdateUriList() {
			// give the system some time to get itself up and running before performing the update
			Thread.Sleep(3000);
			DatabaseChangedDelegate updateUriListMethod = new DatabaseChangedDelegate(this.UpdateUriList);
			while(true) {
				try {
					lock(this.needUriListUpdateLock) {
						while(!this.needUriListUpdate) {
							Monitor.Wait(this.needUriListUpdateLock);
						}
						this.needUriListUpdate = false;
					}
					Thread.Sleep(200);
					if(!this.needUriListUpdate) {
						// The rebuild touches controls, so it is marshalled onto the UI thread
						// rather than run on this background thread.
						this.uriList.BeginInvoke(updateUriListMethod);
					}
				} catch(Exception) {
					// Try again in 10 seconds.
					Thread.Sleep(10000);
				} // finally
			} // while
		} // BackgroundUpdateUriList()

		private void uriList_ItemChanged(object sender, DocChangedEventArgs args) {
			// Update URI in database, and update bookmark panel.
			model.Connection.beginTransaction();
			// The edit is committed before other windows are told, so their reload sees it.
			MiveLinDomain.DocPeerBase.Update(model.Connection, args.Doc);
			model.Connection.commit();
			this.UpdateBookmarkPanel();
			this.UpdatePackagePanel();
			this.SignalDatabaseChange();
		} // uriList_ItemChanged()

		private void uriList_Resize(object sender, EventArgs e) {
			// In compressed mode the rows depend on the width, so a resize rebuilds the list.
			if(this.uriList.DisplayItemMode == UriListDisplayItemMode.COMPRESSED) {
				this.UpdateUriList();
			} // if
		} // uriList_Resize()

		private void uriList_SelectedIndexChanged(object sender, EventArgs e) {
			this.UpdateBookmarkPanel();
		} // uriList_SelectedIndexChaned()

		private void uriList_HyperlinkClicked(object sender, CustomControls.HyperlinkArgs args) {
			// Send navigate message to IE (the receiving thread will restore the window). 
			EnumWindows enumWindows = new EnumWindows();	
			enumWindows.GetWindows();
			// Only visible browser frames are tried. The first one that accepts the message within
			// 5 seconds is restored, and no other frame is contacted.
			foreach(EnumWindowsItem item in enumWindows.Items) {
				if(item.ClassName.Equals("IEFrame") && item.Visible) {
					string messageHandle = item.Handle.ToString();
					ProcessMailBox messageBox = new ProcessMailBox(messageHandle, 1024);
					bool isSet = messageBox.SetContent("navigate:" + args.Url, new TimeSpan(0, 0, 5));
					messageBox.Dispose();
					if(isSet) {
						item.Restore();
						return;
					} // if
				} // if
			} // foreach

			// Failed to send navigate message to IE, launch the process.
			BrowserTool.LaunchBrowser(args.Url);
		} // uriList_HyperlinkClicked()

		/// <summary>
		/// With no selection the panel is cleared. Otherwise it is filled, then reloaded by
		/// UpdatePackagePanel. In both cases the bookmark list is re-filtered afterwards.
		/// </summary>
		private void listView_SelectedIndexChanged(object sender, EventArgs e) {
			// Update the package panel to reflect the selected packages
			IList packages = new ArrayList();
			if(this.packageListView.SelectedItems.Count == 0) {
				this.packagePanel.Packages = packages;
			} else{
				foreach(ListViewItem item in this.packageListView.SelectedItems) {
					long id = ((Package)item.Tag).Id;
					Package package = PackagePeerBase.Load(model.Connection, id);
					if(package != null) {
						packages.Add(package);
					}
				} // foreach
				this.packagePanel.Packages = packages;
				this.UpdatePackagePanel();
			} // if-else

			// Update the Uri list show the bookmarks for only the selected packages.
			this.UpdateUriList();
		} // listView_SelectedIndexChanged()

		private void listView_PackageChanged(object sender, PackageChangedEventArgs args) {
			// Update package in the database, and then update package panel.
			model.Connection.beginTransaction();
			MiveLinDomain.PackagePeerBase.Update(model.Connection, args.Package);
			model.Connection.commit();
			this.UpdatePackagePanel();
		} // listView_PackageChanged()

		private void listView_PackageDeleted(object sender, PackageDeletedEventArgs args) {
			// Remove package from the database.
			model.Connection.beginTransaction();
			MiveLinDomain.PackagePeerBase.Delete(model.Connection, args.Package);
			model.Connection.commit();
		} // listView_PackageDeleted()

		private void bookmarkPanel_BookmarkChanged(object sender, BookmarkDetailChangedEventArgs args) {
			// Update changes to database.
			model.Connection.beginTransaction();
			foreach(Doc doc in args.Docs) {
				MiveLinDomain.DocPeerBase.Update(model.Connection, doc);
			} // foreach
			model.Connection.commit();
			this.UpdateUriList();
			this.SignalDatabaseChange();
		} // bookmarkPanel_BookmarkChanged()

		private void packagePanel_PackageChanged(object sender, PackagesChangedEventArgs args) {
			// Update changes to database.
			model.Connection.beginTransaction();
			foreach(Package package in args.Packages) {
				MiveLinDomain.PackagePeerBase.Update(model.Connection, package);
			} // foreach
			model.Connection.commit();
			this.UpdatePackageListView();
		} // packagePanel_PackageChanged()

		private void packageListView_DropOnPackageIcon(object sender, DropOnPackageArgs args) {
			// Update doc-packages table connection with the id of the package and the id of the doc.
			// Only accept strings that start with Doc.IdList
			if(!args.Data.GetDataPresent(DataFormats.StringFormat)) {
				return;
			}

			// Make sure target package exists
			Package package = PackagePeerBase.Load(model.Connection, args.Package);
			if(package == null) {
				return;
			}

			// Create a list of Doc ids that need to be added 
			IList idList = new ArrayList();
			string possibleIdList = (string)args.Data.GetData(DataFormats.StringFormat);
			// Dropped text must begin with "Doc.IdList=", which is 11 characters and explains
			// Substring(11). The rest is split on both comma and space characters. For example,
			// "Doc.IdList=4,7" yields ids 4 and 7.
			if(!possibleIdList.StartsWith("Doc.IdList=")) {
				return;
			}
			string[] ids = possibleIdList.Substring(11).Split(", ".ToCharArray());
			foreach(string id in ids) {
				idList.Add(Convert.ToInt64(id));
			} // foreach

			// Create listing of Docs to add. 
			IList docList = new ArrayList();
			foreach(long id in idList) {
				Doc doc = MiveLinDomain.DocPeerBase.Load(model.Connection, id);
				if(doc != null) {
					docList.Add(doc);
				} // if
			} // foreach

			// Add each dropped doc to the package
			int count = 0;
			string docName = null;
			// Each doc is appended in its own transaction. A failure rolls back only that doc, and
			// the count and the message reflect only the docs that succeeded.
			foreach(Doc doc in docList) {
				try {
					model.Connection.beginTransaction();
					MiveLinDomain.PackageListPeer.AppendDocToPackage(model.Connection, package, doc);
					model.Connection.commit();
					docName = doc.Name;
					count++;
				} catch(Exception) {
					model.Connection.rollback();
				} // catch
			} // foreach
			// Create and display message about addition
			string displayMessage = null;
			// docName holds the last doc that succeeded. It is only shown when exactly one doc was
			// added.
			if(count == 1) {
				displayMessage = "Added '" + docName + "' to '" + package.Name + "'";
			} else if(count > 1) {
				displayMessage = "Added " + Convert.ToString(count) + " bookmarks to '" + package.Name + "'";
			}
			if(displayMessage != null) {
				MessageBox.Show(this.uriList, displayMessage, "Bookmarks Added", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			// Update package and package list panel if there were updates in a package
			if(count > 0) {
				this.UpdatePackagePanel();
				this.UpdatePackageListView();
			} // if
		} // packageListView_DropOnPackageIcon()

		/** This method is called by ArrayList.Sort() */
		public int Compare(object x, object y) {
			// ArrayList.Sort is not a stable sort, so the comparison itself keeps the database
			// order. Records are ordered by descending search rank (hence the negation), then by
			// ascending listPosition, the index the id had in the database result. Two records
			// only compare equal when both rank and position match, which cannot happen for
			// distinct records.
			SortRecord xRecord = (SortRecord)x;
			SortRecord yRecord = (SortRecord)y;

			// If the result is not equal, then return it
			int result = (-xRecord.searchRank.CompareTo(yRecord.searchRank));
			if(result != 0) {
				return result;
			}
			
			// If the result is equal then compare the two list positions
			if(xRecord.listPosition < yRecord.listPosition) {
				return -1;
			} else if(xRecord.listPosition > yRecord.listPosition) {
				return 1;
			} else {
				return 0;
			}
		} // Compare()

	} // class Controller

} // namespace Client
