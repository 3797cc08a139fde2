// Stand-in for the band-object base library (not served): the base of an Internet Explorer toolbar. The host
// hands in its browser as Explorer, sizes the band from MinSize and MaxSize, and calls CloseDW when the band
// closes. Backspace, which the browser host would take for "back", is handed to the band as BackSpaceDown.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BandObjectLib {
	[Flags]
	public enum BandObjectStyle {
		Horizontal = 1,
		ExplorerToolbar = 2
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class BandObjectAttribute : Attribute {
		public BandObjectAttribute(string name, BandObjectStyle style) {
			Name = name;
			Style = style;
		}

		public string Name { get; }
		public BandObjectStyle Style { get; }
		public string HelpText { get; set; }
	}

	public class BandObject : UserControl {
		public delegate void BackspaceDownEventHandler(object sender);

		public event BackspaceDownEventHandler BackSpaceDown;

		public SHDocVw.WebBrowserClass Explorer { get; set; }
		public Size MinSize { get; set; }
		public Size MaxSize { get; set; }

		public virtual void CloseDW(uint dwReserved) {
			Dispose();
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			if (keyData == Keys.Back && BackSpaceDown != null) {
				BackSpaceDown(this);
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
	}
}
