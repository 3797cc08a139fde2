/*
 * Declares the delegate signatures the controls use for their events, and the EventArgs classes
 * that carry each payload. Each args class keeps its constructor arguments in private fields
 * behind getters only, so a receiver cannot swap them. The list objects inside are the sender's
 * own and stay shared.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace CustomControls
{
	public delegate void ItemChangedDelegate(object sender, DocChangedEventArgs args);
	public delegate void HyperlinkDelegate(object sender, HyperlinkArgs args);
	public delegate void ValueChangedDelegate(object sender, ValueChangedEventArgs args);
	public delegate void PackageChangedDelegate(object sender, PackageChangedEventArgs args);
	public delegate void PackageDeletedDelegate(object sender, PackageDeletedEventArgs args);
	public delegate void DropOnPackageDelegate(object sender, DropOnPackageArgs args);
	public delegate void BookmarkDetailChangedDelegate(object sender, BookmarkDetailChangedEventArgs args);
	public delegate void BookmarksClickedDelegate(object sender, BookmarksClickedEventArgs args);
	public delegate void PackagesDetailChangedDelegate(object sender, PackagesChangedEventArgs args);
	/// <summary>
	/// Unlike the event delegates, this one takes no arguments and returns a string array to its
	/// caller.
	/// </summary>
	public delegate string[] GetDistinctTags();
	/// <summary>
	/// Plain EventArgs signature; BusyForm raises its finished event with it.
	/// </summary>
	public delegate void ButtonPushed(object sender, EventArgs args);

	public class PackageDeletedEventArgs : EventArgs
	{
		private MiveLinDomain.Package package;

		public PackageDeletedEventArgs(MiveLinDomain.Package package)
		{
			this.package = package;
		}

		public MiveLinDomain.Package Package
		{
			get { return package; }
		}
	}

	/// <summary>
	/// The dropped data and the Id of the package it was dropped on.
	/// </summary>
	public class DropOnPackageArgs : EventArgs
	{
		private IDataObject data;
		/// <summary>
		/// An Id of type long, not a Package object as PackageDeletedEventArgs carries.
		/// </summary>
		private long package;

		public DropOnPackageArgs(IDataObject data, long package)
		{
			this.data = data;
			this.package = package;
		}

		public IDataObject Data
		{
			get { return data; }
		}

		public long Package
		{
			get { return package; }
		}
	}

	/// <summary>
	/// The bookmarks (MiveLinDomain.Doc) whose value was changed.
	/// </summary>
	public class BookmarkDetailChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Stored by reference: sender and receivers share this list, so changes made to it after
		/// the event is raised are seen by all of them.
		/// </summary>
		private IList docs;

		public BookmarkDetailChangedEventArgs(IList docs)
		{
			this.docs = docs;
		}

		public IList Docs
		{
			get { return docs; }
		}
	}

	public class BookmarksClickedEventArgs : EventArgs
	{
		private IList docs;

		public BookmarksClickedEventArgs(IList docs)
		{
			this.docs = docs;
		}

		public IList Docs
		{
			get { return docs; }
		}
	}

	/// <summary>
	/// The packages (MiveLinDomain.Package) whose value was changed.
	/// </summary>
	public class PackagesChangedEventArgs : EventArgs
	{
		private IList packages;

		public PackagesChangedEventArgs(IList packages)
		{
			this.packages = packages;
		}

		public IList Packages
		{
			get { return packages; }
		}
	}
}
