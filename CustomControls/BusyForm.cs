using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// Shows a message while Monitor watches a worker thread; it closes when the thread ends or
	/// the given time is up, then raises finished.
	/// </summary>
	public class BusyForm : System.Windows.Forms.Form
	{
		public event ButtonPushed finished;

		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Timer timer;
		private Thread thread;
		private DateTime deadline;

		public BusyForm(string message)
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.timer = new System.Windows.Forms.Timer();
			this.messageLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.messageLabel.Text = message;
			this.timer.Interval = 100;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			this.ClientSize = new System.Drawing.Size(280, 80);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.ShowInTaskbar = false;
			this.Text = "Peer>Mark";
			this.Controls.Add(this.messageLabel);
		}

		/// <summary>
		/// Shows the form modally until the thread ends or seconds have passed.
		/// </summary>
		public void Monitor(Thread thread, int seconds)
		{
			this.thread = thread;
			this.deadline = DateTime.Now.AddSeconds(seconds);
			this.Cursor = Cursors.WaitCursor;
			timer.Start();
			ShowDialog();
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			if (thread.IsAlive && DateTime.Now < deadline)
				return;
			timer.Stop();
			Close();
			if (finished != null)
				finished(this, EventArgs.Empty);
		}
	}
}
