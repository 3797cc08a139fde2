// Stand-in for the MsHtmHstInterop interop assembly (the renderer's hosting interfaces): the UI handler a
// host gives a document through ICustomDoc, with the types of its members. The browser stand-in asks it for
// its host flags (no 3D border, no scroll bars) when it shows a page.
using System;

namespace MsHtmHstInterop {
	public interface ICustomDoc {
		void SetUIHandler(IDocHostUIHandler pUIHandler);
	}

	public interface IDocHostUIHandler {
		void EnableModeless(int fEnable);
		void FilterDataObject(IDataObject pDO, out IDataObject ppDORet);
		void GetDropTarget(IDropTarget pDropTarget, out IDropTarget ppDropTarget);
		void GetExternal(out object ppDispatch);
		void GetHostInfo(ref _DOCHOSTUIINFO pInfo);
		void GetOptionKeyPath(out string pchKey, uint dw);
		void HideUI();
		void OnDocWindowActivate(int fActivate);
		void OnFrameWindowActivate(int fActivate);
		void ResizeBorder(ref tagRECT prcBorder, IOleInPlaceUIWindow pUIWindow, int fRameWindow);
		void ShowContextMenu(uint dwID, ref tagPOINT ppt, object pcmdtReserved, object pdispReserved);
		void ShowUI(uint dwID, IOleInPlaceActiveObject pActiveObject, IOleCommandTarget pCommandTarget, IOleInPlaceFrame pFrame, IOleInPlaceUIWindow pDoc);
		void TranslateAccelerator(ref tagMSG lpmsg, ref Guid pguidCmdGroup, uint nCmdID);
		void TranslateUrl(uint dwTranslate, ref ushort pchURLIn, IntPtr ppchURLOut);
		void UpdateUI();
	}

	public struct _DOCHOSTUIINFO {
		public uint dwFlags;
	}

	[Flags]
	public enum DOCHOSTUIFLAG {
		DOCHOSTUIFLAG_NO3DBORDER = 0x4,
		DOCHOSTUIFLAG_SCROLL_NO = 0x8,
		DOCHOSTUIFLAG_DISABLE_SCRIPT_INACTIVE = 0x10
	}

	public struct tagRECT {}
	public struct tagPOINT {}
	public struct tagMSG {}
	public interface IDataObject {}
	public interface IDropTarget {}
	public interface IOleInPlaceUIWindow {}
	public interface IOleInPlaceActiveObject {}
	public interface IOleCommandTarget {}
	public interface IOleInPlaceFrame {}
}
