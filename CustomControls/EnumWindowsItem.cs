using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

namespace CustomControls {
	/// <summary>
	/// A window found by EnumWindows, or named by its handle, read and driven through user32
	/// (on Linux the stand-in stubs/user32, mapped in CustomControls.dll.config).
	/// </summary>
	public class EnumWindowsItem {
		private const int SW_RESTORE = 9;
		private const int WM_CLOSE = 0x0010;
		private IntPtr hWnd = IntPtr.Zero;

		public EnumWindowsItem(IntPtr hWnd) {
			this.hWnd = hWnd;
		}
		public IntPtr Handle {
			get {return hWnd;}
		}
		public string Text {
			get {
				StringBuilder text = new StringBuilder(1024);
				UnManagedMethods.GetWindowText(hWnd, text, text.Capacity);
				return text.ToString();
			}
		}
		public string ClassName {
			get {
				StringBuilder className = new StringBuilder(256);
				UnManagedMethods.GetClassName(hWnd, className, className.Capacity);
				return className.ToString();
			}
		}
		public bool Visible {
			get {return UnManagedMethods.IsWindowVisible(hWnd) != 0;}
		}
		// The window's rectangle in screen coordinates.
		public Rectangle Rect {
			get {
				RECT rect = new RECT();
				UnManagedMethods.GetWindowRect(hWnd, ref rect);
				return new Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
			}
		}
		// Shows the window again (also from minimized) and brings it to the front.
		public void Restore() {
			UnManagedMethods.ShowWindow(hWnd, SW_RESTORE);
			UnManagedMethods.SetForegroundWindow(hWnd);
		}
		// Asks the window to close, as its close button does; it may still refuse.
		public void Close() {
			UnManagedMethods.PostMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct RECT {
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		private class UnManagedMethods {
			[DllImport("user32")]
			public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
			[DllImport("user32")]
			public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
			[DllImport("user32")]
			public static extern int IsWindowVisible(IntPtr hWnd);
			[DllImport("user32")]
			public static extern int GetWindowRect(IntPtr hWnd, ref RECT lpRect);
			[DllImport("user32")]
			public static extern int ShowWindow(IntPtr hWnd, int nCmdShow);
			[DllImport("user32")]
			public static extern int SetForegroundWindow(IntPtr hWnd);
			[DllImport("user32")]
			public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		}
	}
}
