/*
 * A user control that lets the user turn unrated page history on or off, choose how many days to
 * keep it (1 to 7), and ask for the history to be cleared. The checkbox enables or disables the
 * settings group that holds the day count. DaysOfHistory combines both into one number, where 0
 * means off. The clear button does no work itself; it only raises ClearHistoryButtonPushed for the
 * owner to handle.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CustomControls
{
	/// <summary>
	/// Options Panel for UserForm.
	/// Allows the user to specify how many days to keep unrated history.
	/// </summary>
	public class HistoryOptionsPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised with the button's own sender and event args when the clear button is clicked; if
		/// no handler is attached, the click does nothing.
		/// </summary>
		public event ButtonPushed ClearHistoryButtonPushed;

		#region Component Designer generated code
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox enableHistoryCheckBox;
		private System.Windows.Forms.NumericUpDown daysUpDown;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button clearHistoryButton;

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Create this panel with its label and controls.
		/// </summary>
		public HistoryOptionsPanel()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			label1.Text = "Peer>Mark can automatically remember all of your web page visits in order--even the ones that you leave unrated.";
			label1.Text += " This allows you to go back to any recently used page by using the History feature in the toolbar.";
			label1.Text += "The unrated pages will be dropped from the database after a given number of days.";
			label1.Text += "\r\n\r\nIf you do not wish Peer>Mark to record your unrated page history, then uncheck the box below.";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.enableHistoryCheckBox = new System.Windows.Forms.CheckBox();
			this.daysUpDown = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.clearHistoryButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.daysUpDown)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.label1.BackColor = System.Drawing.SystemColors.Info;
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.ForeColor = System.Drawing.SystemColors.InfoText;
			this.label1.Location = new System.Drawing.Point(0, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(296, 136);
			this.label1.TabIndex = 0;
			// 
			// enableHistoryCheckBox
			// 
			this.enableHistoryCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.enableHistoryCheckBox.Checked = true;
			this.enableHistoryCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.enableHistoryCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.enableHistoryCheckBox.Location = new System.Drawing.Point(24, 168);
			this.enableHistoryCheckBox.Name = "enableHistoryCheckBox";
			this.enableHistoryCheckBox.Size = new System.Drawing.Size(256, 24);
			this.enableHistoryCheckBox.TabIndex = 1;
			this.enableHistoryCheckBox.Text = "Enable history feature";
			this.enableHistoryCheckBox.CheckedChanged += new System.EventHandler(this.enableHistoryCheckBox_CheckedChanged);
			// 
			// daysUpDown
			// 
			this.daysUpDown.Location = new System.Drawing.Point(16, 56);
			this.daysUpDown.Maximum = new System.Decimal(new int[] {
																	   7,
																	   0,
																	   0,
																	   0});
			this.daysUpDown.Minimum = new System.Decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   0});
			this.daysUpDown.Name = "daysUpDown";
			this.daysUpDown.Size = new System.Drawing.Size(48, 20);
			this.daysUpDown.TabIndex = 2;
			this.daysUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.daysUpDown.Value = new System.Decimal(new int[] {
																	 1,
																	 0,
																	 0,
																	 0});
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label2.Location = new System.Drawing.Point(16, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(216, 24);
			this.label2.TabIndex = 3;
			this.label2.Text = "Number of days to keep unrated bookmarks:";
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.daysUpDown);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(40, 208);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(240, 96);
			this.groupBox1.TabIndex = 4;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Settings";
			// 
			// clearHistoryButton
			// 
			this.clearHistoryButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.clearHistoryButton.Location = new System.Drawing.Point(96, 336);
			this.clearHistoryButton.Name = "clearHistoryButton";
			this.clearHistoryButton.Size = new System.Drawing.Size(112, 23);
			this.clearHistoryButton.TabIndex = 5;
			this.clearHistoryButton.Text = "Clear History Now";
			this.clearHistoryButton.Click += new System.EventHandler(this.clearHistoryButton_Click);
			// 
			// HistoryOptionsPanel
			// 
			this.Controls.Add(this.clearHistoryButton);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.enableHistoryCheckBox);
			this.Controls.Add(this.label1);
			this.Name = "HistoryOptionsPanel";
			this.Size = new System.Drawing.Size(300, 400);
			((System.ComponentModel.ISupportInitialize)(this.daysUpDown)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#endregion

		private void enableHistoryCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			// Greys out the day count while history is off. The group's state follows the checkbox
			// whether the user or the DaysOfHistory setter changes it.
			groupBox1.Enabled = enableHistoryCheckBox.Checked;
		}

		#region Properties
		/// <summary>
		/// Get/Set the number of days that Peer>Mark should remember unrated web pages.
		/// </summary>
		public int DaysOfHistory
		{
			get
			{
				// While history is off, the day count in the spinner is ignored and 0 is returned,
				// so callers treat "off" and "zero days" the same.
				if (enableHistoryCheckBox.Checked)
					return Convert.ToInt32(daysUpDown.Value);
				else
					return 0;
			}
			set
			{
				// Zero or a negative value turns history off and leaves the spinner's last day
				// count in place.
				if (value<=0)
				{
					enableHistoryCheckBox.Checked = false;
				}
				else
				{
					enableHistoryCheckBox.Checked = true;
					// Clamped because assigning a value above the spinner's Maximum of 7 would
					// throw, so 30 becomes 7; the lower bound of 1 is already met because value is
					// positive here.
					daysUpDown.Value = Math.Min(7,value);
				}
			}
		}
		#endregion

		private void clearHistoryButton_Click(object sender, System.EventArgs e)
		{
			if (ClearHistoryButtonPushed!=null)
				ClearHistoryButtonPushed(sender,e);
		}

	}
}
