/*
 * Collects window handles from the user32 EnumWindows or EnumChildWindows calls into a read-only
 * collection. Each GetWindows overload replaces the collection, then hands user32 a delegate to
 * WindowEnum, which is called once per window and turns OnWindowEnum's bool into the 1 or 0 the
 * API expects. Subclasses can override OnWindowEnum to filter handles or stop early. Items stays
 * null until a GetWindows call.
 */
using System;
using System.Runtime.InteropServices;

namespace CustomControls {
	public class EnumWindows {
		private EnumWindowsCollection items = null;

		private delegate int EnumWindowsProc(IntPtr hwnd, int lParam);
		public EnumWindowsCollection Items {
			get {return items;}
		}
		public void GetWindows() {
			items = new EnumWindowsCollection();
			UnManagedMethods.EnumWindows(new EnumWindowsProc(this.WindowEnum), 0);
		}

		public void GetWindows(IntPtr hWndParent) {
			items = new EnumWindowsCollection();
			UnManagedMethods.EnumChildWindows(hWndParent, new EnumWindowsProc(this.WindowEnum), 0);
		}

		private int WindowEnum(IntPtr hWnd, int lParam) {
			// Returning 0 makes user32 stop the enumeration before the remaining windows.
			if (OnWindowEnum(hWnd))
				return 1;
			else
				return 0;
		}

		// return true to continue enumeration, false to stop it.
		protected virtual bool OnWindowEnum(IntPtr hWnd) {
			items.Add(hWnd);
			return true;
		}

		private class UnManagedMethods {
			[DllImport("user32")]
			public static extern int EnumWindows(EnumWindowsProc lpEnumFunc, int lParam);
			[DllImport("user32")]
			public static extern int EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, int lParam);
		}
	}

	public class EnumWindowsCollection : System.Collections.ReadOnlyCollectionBase {
		public void Add(IntPtr hWnd) {
			EnumWindowsItem item = new EnumWindowsItem(hWnd);
			this.InnerList.Add(item);
		}
		public EnumWindowsItem this[int index] {
			get {return (EnumWindowsItem)this.InnerList[index];}
		}
	}
}
