// Part of the Internet Explorer stand-in: gives a window the X class (WM_CLASS) that IE's window of the same
// part has on Windows, since Mono's X11 backend sets no WM_CLASS of its own. Mono's Control.Handle is the
// client window inside the control's outer window, so both get it. Mono's X error handler reports a failure.
using System;
using System.Runtime.InteropServices;

namespace SHDocVw {
	public static class XWindow {
		[StructLayout(LayoutKind.Sequential)]
		struct XClassHint {
			public string res_name;
			public string res_class;
		}

		[DllImport("libX11")]
		static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11")]
		static extern int XCloseDisplay(IntPtr display);
		[DllImport("libX11")]
		static extern int XSetClassHint(IntPtr display, IntPtr window, ref XClassHint hint);
		[DllImport("libX11")]
		static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
		[DllImport("libX11")]
		static extern int XFree(IntPtr data);

		public static void SetClass(IntPtr window, string name) {
			IntPtr display = XOpenDisplay(IntPtr.Zero);
			if (display == IntPtr.Zero) return;
			XClassHint hint = new XClassHint();
			hint.res_name = name;
			hint.res_class = name;
			XSetClassHint(display, window, ref hint);
			IntPtr root, parent, children;
			int count;
			if (XQueryTree(display, window, out root, out parent, out children, out count) != 0) {
				if (children != IntPtr.Zero) XFree(children);
				if (parent != root) XSetClassHint(display, parent, ref hint);
			}
			XCloseDisplay(display);
		}
	}
}
