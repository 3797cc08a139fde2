/* Stand-in for Windows' user32 window calls that CustomControls makes (EnumWindows,
 * EnumWindowsItem, GraphicsUtil), over Xlib on the display named by DISPLAY.
 *
 * A window's handle is the id Mono's X11 backend gives Form.Handle: the client window inside the
 * top-level window that carries the title. Text, showing and closing (and the class, when the
 * window has none of its own) belong to that top-level window, here called the frame of the
 * handle: the first of the handle and its ancestors that a window manager manages (WM_STATE)
 * or that is a child of the root. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#define WM_CLOSE 0x0010

typedef int (*EnumWindowsProc)(Window hWnd, int lParam);
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Display *display;
static int (*other_handler)(Display *, XErrorEvent *);
static int failed;

/* Errors on this library's own connection (a window that has gone) make the call fail instead of
 * ending the process; errors on other connections (Mono's) go to the handler they had. */
static int on_error(Display *d, XErrorEvent *e)
{
	if (d != display)
		return other_handler(d, e);
	failed = 1;
	return 0;
}

static int begin(void)
{
	pthread_mutex_lock(&lock);
	if (!display)
		display = XOpenDisplay(NULL);
	if (!display) {
		pthread_mutex_unlock(&lock);
		return 0;
	}
	other_handler = XSetErrorHandler(on_error);
	failed = 0;
	return 1;
}

static int end(int result)
{
	XSync(display, False);
	XSetErrorHandler(other_handler);
	pthread_mutex_unlock(&lock);
	return failed ? 0 : result;
}

static Window *children_of(Window w, unsigned int *n)
{
	Window root, parent, *children = NULL;
	if (!XQueryTree(display, w, &root, &parent, &children, n))
		*n = 0;
	return children;
}

static int managed(Window w)
{
	Atom type = None;
	int format;
	unsigned long count, left;
	unsigned char *data = NULL;
	XGetWindowProperty(display, w, XInternAtom(display, "WM_STATE", False), 0, 0, False,
		AnyPropertyType, &type, &format, &count, &left, &data);
	if (data)
		XFree(data);
	return type != None;
}

static Window frame_of(Window w)
{
	Window root = 0, parent = 0, *children = NULL;
	unsigned int n;
	while (!managed(w) && XQueryTree(display, w, &root, &parent, &children, &n) && parent != root) {
		if (children)
			XFree(children);
		children = NULL;
		w = parent;
	}
	if (children)
		XFree(children);
	return w;
}

/* The managed window at or below a top-level window (under a window manager the top-level window
 * is the manager's decoration around it), or 0. */
static Window managed_below(Window w)
{
	unsigned int n, i;
	Window found = managed(w) ? w : 0, *children = found ? NULL : children_of(w, &n);
	for (i = 0; children && i < n && !found; i++)
		found = managed_below(children[i]);
	if (children)
		XFree(children);
	return found;
}

/* The handle of a top-level window: the first child (Mono's client window) of its managed
 * window, or that window itself when it has no child. */
static Window handle_of(Window top)
{
	unsigned int n;
	Window w = managed_below(top), *children;
	if (!w)
		w = top;
	children = children_of(w, &n);
	if (children) {
		if (n > 0)
			w = children[0];
		XFree(children);
	}
	return w;
}

static void add_below(Window w, Window **list, unsigned int *count)
{
	unsigned int n, i;
	Window *children = children_of(w, &n);
	for (i = 0; i < n; i++) {
		*list = realloc(*list, (*count + 1) * sizeof(Window));
		(*list)[(*count)++] = children[i];
		add_below(children[i], list, count);
	}
	if (children)
		XFree(children);
}

/* The callback runs after the lock is released, so it may call this library itself. */
static int report(Window *list, unsigned int count, EnumWindowsProc proc, int lParam)
{
	unsigned int i;
	for (i = 0; i < count && proc(list[i], lParam); i++)
		;
	free(list);
	return 1;
}

/* Lists the top-level windows, topmost first as Windows does. */
int EnumWindows(EnumWindowsProc proc, int lParam)
{
	unsigned int n = 0, i;
	Window *children, *list;
	if (!begin())
		return 0;
	children = children_of(DefaultRootWindow(display), &n);
	list = malloc((n + 1) * sizeof(Window));
	for (i = 0; i < n; i++)
		list[i] = handle_of(children[n - 1 - i]);
	if (children)
		XFree(children);
	end(1);
	return report(list, n, proc, lParam);
}

/* Lists every window below hWndParent. */
int EnumChildWindows(Window hWndParent, EnumWindowsProc proc, int lParam)
{
	unsigned int count = 0;
	Window *list = NULL;
	if (!begin())
		return 0;
	add_below(hWndParent, &list, &count);
	end(1);
	return report(list, count, proc, lParam);
}

static int copy_out(const char *text, char *buf, int max)
{
	int length = text ? strlen(text) : 0;
	if (max <= 0)
		return 0;
	if (length > max - 1)
		length = max - 1;
	memcpy(buf, text ? text : "", length);
	buf[length] = 0;
	return length;
}

/* The frame's title: _NET_WM_NAME (UTF-8, as Mono hands strings over), else WM_NAME. */
int GetWindowText(Window hWnd, char *buf, int max)
{
	Atom type = None;
	int format, length;
	unsigned long count, left;
	unsigned char *data = NULL;
	char *name = NULL;
	Window frame;
	if (!begin())
		return copy_out(NULL, buf, max);
	frame = frame_of(hWnd);
	XGetWindowProperty(display, frame, XInternAtom(display, "_NET_WM_NAME", False), 0, 1024,
		False, XInternAtom(display, "UTF8_STRING", False), &type, &format, &count, &left, &data);
	if (data == NULL || type == None)
		XFetchName(display, frame, &name);
	length = copy_out(data && type != None ? (char *)data : name, buf, max);
	if (data)
		XFree(data);
	if (name)
		XFree(name);
	return end(length);
}

/* The WM_CLASS class part of the window, or of its frame when the window has none. */
int GetClassName(Window hWnd, char *buf, int max)
{
	XClassHint hint = { NULL, NULL };
	int length;
	if (!begin())
		return copy_out(NULL, buf, max);
	if (!XGetClassHint(display, hWnd, &hint))
		XGetClassHint(display, frame_of(hWnd), &hint);
	length = copy_out(hint.res_class, buf, max);
	if (hint.res_name)
		XFree(hint.res_name);
	if (hint.res_class)
		XFree(hint.res_class);
	return end(length);
}

/* Visible when the window and all its ancestors are mapped. */
int IsWindowVisible(Window hWnd)
{
	XWindowAttributes attributes;
	if (!begin())
		return 0;
	attributes.map_state = IsUnmapped;
	XGetWindowAttributes(display, hWnd, &attributes);
	return end(attributes.map_state == IsViewable);
}

/* The window's own rectangle in screen coordinates. */
int GetWindowRect(Window hWnd, RECT *rect)
{
	XWindowAttributes attributes;
	Window child;
	int x = 0, y = 0;
	if (!begin())
		return 0;
	memset(&attributes, 0, sizeof(attributes));
	XGetWindowAttributes(display, hWnd, &attributes);
	XTranslateCoordinates(display, hWnd, DefaultRootWindow(display), 0, 0, &x, &y, &child);
	rect->left = x;
	rect->top = y;
	rect->right = x + attributes.width;
	rect->bottom = y + attributes.height;
	return end(1);
}

/* Maps the window and its frame (only SW_RESTORE is asked for: Mono unmaps both to hide a form);
 * a window manager also restores a frame from an icon when it is mapped. */
int ShowWindow(Window hWnd, int nCmdShow)
{
	if (!begin())
		return 0;
	XMapWindow(display, hWnd);
	XMapWindow(display, frame_of(hWnd));
	return end(1);
}

/* Raises the frame above the other windows. */
int SetForegroundWindow(Window hWnd)
{
	if (!begin())
		return 0;
	XRaiseWindow(display, frame_of(hWnd));
	return end(1);
}

/* Only WM_CLOSE is asked for: it asks the frame to close with WM_DELETE_WINDOW, as a window
 * manager's close button does. */
int PostMessage(Window hWnd, unsigned int msg, long wParam, long lParam)
{
	XEvent event;
	if (msg != WM_CLOSE || !begin())
		return 0;
	memset(&event, 0, sizeof(event));
	event.xclient.type = ClientMessage;
	event.xclient.window = frame_of(hWnd);
	event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
	event.xclient.format = 32;
	event.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
	event.xclient.data.l[1] = CurrentTime;
	XSendEvent(display, event.xclient.window, False, NoEventMask, &event);
	return end(1);
}

static int translate(Window hWnd, POINT *point, int toScreen)
{
	Window root, child;
	if (!begin())
		return 0;
	root = DefaultRootWindow(display);
	XTranslateCoordinates(display, toScreen ? hWnd : root, toScreen ? root : hWnd, point->x, point->y,
		&point->x, &point->y, &child);
	return end(1);
}

int ClientToScreen(int hWnd, POINT *point)
{
	return translate(hWnd, point, 1);
}

int ScreenToClient(int hWnd, POINT *point)
{
	return translate(hWnd, point, 0);
}
