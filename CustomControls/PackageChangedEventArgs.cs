using System;
using System.Windows.Forms;
using MiveLinDomain;

namespace CustomControls
{
	/// <summary>
	/// Event data for a package that was renamed in the list.
	/// </summary>
	public class PackageChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Position of the item in the list at the time of the rename, before the list is sorted
		/// again.
		/// </summary>
		private int index;
		private MiveLinDomain.Package package;

		public PackageChangedEventArgs(int index, MiveLinDomain.Package package)
		{
			this.index = index;
			this.package = package;
		}

		#region Properties
		public int Index
		{
			get
			{
				return index;
			}
		}

		public MiveLinDomain.Package Package
		{
			get
			{
				return package;
			}
		}
		#endregion
	}
}
