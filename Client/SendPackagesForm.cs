/*
 * The constructor prefills the subject with the package names, and fills in the recent recipients
 * of each package, the last message used for these packages and the contacts, most recently sent
 * first. Preview renders the mail on the form's own model. Send opens a second Model and runs
 * EmailServerWaiter.SendPackages on a background thread watched by a BusyForm. Only when no error
 * comes back does it store each recipient and one Delivery per package and recipient in one
 * transaction.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

using Util;                                         // PathTool
using CustomControls;                               // BusyForm
using MiveLinDomain;
using static MiveLinDomain.Delivery;

namespace Client
{
	/// <summary>
	/// Sends packages by email: the recipients are known contacts that are checked, and one more
	/// typed by name and address, which is stored as a contact. Each package and recipient of a
	/// sent mail is stored as a Delivery.
	/// </summary>
	public class SendPackagesForm : System.Windows.Forms.Form
	{
		private Model model;
		private IList packages;
		/// <summary>The known contacts, in the order of contactsListBox.</summary>
		private IList contacts;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckedListBox contactsListBox;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox nameText;
		private System.Windows.Forms.TextBox emailText;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox subjectText;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox messageText;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.ComboBox styleComboBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ListBox lastRecipientsListBox;
		private System.Windows.Forms.Button previewButton;
		private System.Windows.Forms.Button sendButton;
		private System.Windows.Forms.Button cancelButton;

		public SendPackagesForm(Model model, IList packages)
		{
			this.model = model;
			this.packages = packages;
			InitializeComponent();

			IList packageIds = new ArrayList();
			foreach(Package package in packages)
			{
				packageIds.Add(package.Id);
				// Names are joined with commas: packages "Tools" and "News" give the subject
				// "Tools, News".
				subjectText.Text += (subjectText.Text.Length > 0 ? ", " : "") + package.Name;
				foreach(string[] recipient in DeliveryPeer.ListRecipientsByPackageId(model.Connection, package.Id, 5))
				{
					lastRecipientsListBox.Items.Add(package.Name + ": " + recipient[1] + ", " + recipient[0]);
				}
			}
			string message = DeliveryPeer.GetLastMessageForPackageIds(model.Connection, packageIds);
			// A null result leaves the message box empty.
			messageText.Text = message == null ? "" : message;

			contacts = ContactPeerBase.List(model.Connection, "order by lastSent desc");
			foreach(Contact contact in contacts)
			{
				// Items are added in the order of contacts, so a list index is also an index into
				// contacts, which Recipients relies on.
				contactsListBox.Items.Add(contact.DisplayName + " <" + contact.Email + ">");
			}
			styleComboBox.Items.AddRange(new object[] { EmailStyle.ALL, EmailStyle.CAPTIONS });
			styleComboBox.SelectedIndex = 0;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.contactsListBox = new System.Windows.Forms.CheckedListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.nameText = new System.Windows.Forms.TextBox();
			this.emailText = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.subjectText = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.messageText = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.styleComboBox = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.lastRecipientsListBox = new System.Windows.Forms.ListBox();
			this.previewButton = new System.Windows.Forms.Button();
			this.sendButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.Text = "Send to contacts:";
			this.contactsListBox.CheckOnClick = true;
			this.contactsListBox.Location = new System.Drawing.Point(8, 24);
			this.contactsListBox.Name = "contactsListBox";
			this.contactsListBox.Size = new System.Drawing.Size(384, 84);
			this.label2.Location = new System.Drawing.Point(8, 116);
			this.label2.Size = new System.Drawing.Size(384, 16);
			this.label2.Text = "and to a new contact (name, email address):";
			this.nameText.Location = new System.Drawing.Point(8, 132);
			this.nameText.Name = "nameText";
			this.nameText.Size = new System.Drawing.Size(160, 20);
			this.emailText.Location = new System.Drawing.Point(176, 132);
			this.emailText.Name = "emailText";
			this.emailText.Size = new System.Drawing.Size(216, 20);
			this.label3.Location = new System.Drawing.Point(8, 164);
			this.label3.Size = new System.Drawing.Size(56, 16);
			this.label3.Text = "Subject:";
			this.subjectText.Location = new System.Drawing.Point(64, 162);
			this.subjectText.Name = "subjectText";
			this.subjectText.Size = new System.Drawing.Size(328, 20);
			this.label4.Location = new System.Drawing.Point(8, 190);
			this.label4.Size = new System.Drawing.Size(200, 16);
			this.label4.Text = "Message:";
			this.messageText.AcceptsReturn = true;
			this.messageText.Location = new System.Drawing.Point(8, 206);
			this.messageText.Multiline = true;
			this.messageText.Name = "messageText";
			this.messageText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.messageText.Size = new System.Drawing.Size(384, 96);
			this.label5.Location = new System.Drawing.Point(8, 313);
			this.label5.Size = new System.Drawing.Size(56, 16);
			this.label5.Text = "Style:";
			this.styleComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.styleComboBox.Location = new System.Drawing.Point(64, 310);
			this.styleComboBox.Name = "styleComboBox";
			this.styleComboBox.Size = new System.Drawing.Size(120, 21);
			this.label6.Location = new System.Drawing.Point(8, 340);
			this.label6.Size = new System.Drawing.Size(384, 16);
			this.label6.Text = "Last sent to:";
			this.lastRecipientsListBox.Location = new System.Drawing.Point(8, 356);
			this.lastRecipientsListBox.Name = "lastRecipientsListBox";
			this.lastRecipientsListBox.Size = new System.Drawing.Size(384, 69);
			this.previewButton.Location = new System.Drawing.Point(8, 436);
			this.previewButton.Name = "previewButton";
			this.previewButton.Text = "Preview";
			this.previewButton.Click += new System.EventHandler(this.previewButton_Click);
			this.sendButton.Location = new System.Drawing.Point(236, 436);
			this.sendButton.Name = "sendButton";
			this.sendButton.Text = "Send";
			this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(317, 436);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Text = "Cancel";
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(400, 468);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.cancelButton, this.sendButton, this.previewButton, this.lastRecipientsListBox, this.label6,
				this.styleComboBox, this.label5, this.messageText, this.label4, this.subjectText, this.label3,
				this.emailText, this.nameText, this.label2, this.contactsListBox, this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Send Packages by Email";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The checked contacts, and the typed one: the contact of that name when there is one,
		/// else a new contact, not stored yet.
		/// </summary>
		private IList Recipients()
		{
			IList recipients = new ArrayList();
			foreach(int index in contactsListBox.CheckedIndices)
			{
				recipients.Add(contacts[index]);
			}
			// The typed contact counts only when an email address is entered; a found contact gets
			// the typed address, which the send then stores by Update.
			if(emailText.Text.Trim().Length > 0)
			{
				Contact contact = ContactPeer.LoadByDisplayName(model.Connection, nameText.Text.Trim());
				if(contact == null)
				{
					contact = new Contact();
					contact.DisplayName = nameText.Text.Trim();
				}
				contact.Email = emailText.Text.Trim();
				recipients.Add(contact);
			}
			return recipients;
		}

		private void previewButton_Click(object sender, System.EventArgs e)
		{
			new EmailServer(model).PreviewPackages(subjectText.Text, messageText.Text, packages, (EmailStyle)styleComboBox.SelectedItem);
		}

		/// <summary>
		/// The send runs on a connection of its own, as the other waiting threads do, since the
		/// window keeps reading its own while it paints. A send still running when the server's
		/// timeout is up is aborted, which the waiter reports as its error.
		/// </summary>
		private void sendButton_Click(object sender, System.EventArgs e)
		{
			Model sendModel = new Model(PathTool.GetPath("mivelin.schemafile", "clientSchema.sql"), PathTool.GetPath("mivelin.databasefile", "mivelin.db"));
			EmailServer emailServer = new EmailServer(sendModel);
			// Without a configured server the second Model is disposed and nothing is sent or
			// stored.
			if(!emailServer.Configured)
			{
				sendModel.Dispose();
				MessageBox.Show(this, "Enter your name and email address, and your email server, under Options first.", "Send Packages", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// Recipients and the style are read on the window thread before the worker starts,
			// since the worker must not touch the controls.
			IList recipients = Recipients();
			EmailStyle style = (EmailStyle)styleComboBox.SelectedItem;
			EmailServerWaiter waiter = new EmailServerWaiter(emailServer, subjectText.Text, messageText.Text, packages, recipients, style);
			int timeout = emailServer.ServerTimeout;
			Thread thread = new Thread(new ThreadStart(waiter.SendPackages));
			thread.IsBackground = true;
			thread.Start();
			BusyForm busyForm = new BusyForm("Sending packages by email.");
			busyForm.Monitor(thread, timeout);
			busyForm.Dispose();
			if(thread.IsAlive)
			{
				// Abort, then Join, so the worker has stopped before its Model is disposed below.
				thread.Abort();
				thread.Join();
			}
			sendModel.Dispose();
			if(waiter.ErrorMessage != null)
			{
				MessageBox.Show(this, waiter.ErrorMessage, "Email Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// One time stamp serves every LastSent and Delivery: two recipients and three packages
			// give six Delivery rows sharing it.
			DateTime now = DateTime.Now;
			model.Connection.beginTransaction();
			foreach(Contact contact in recipients)
			{
				contact.LastSent = now;
				// The Delivery rows below read contact.Id, so the insert or update comes first.
				if(contact.Id == 0)
				{
					ContactPeerBase.Insert(model.Connection, contact);
				}
				else
				{
					ContactPeerBase.Update(model.Connection, contact);
				}
				foreach(Package package in packages)
				{
					Delivery delivery = new Delivery();
					delivery.Package = package.Id;
					delivery.Contact = contact.Id;
					delivery.Subject = subjectText.Text;
					delivery.Message = messageText.Text;
					// The style is stored by its enum name.
					delivery.Style = style.ToString();
					delivery.Time = now;
					DeliveryPeerBase.Insert(model.Connection, delivery);
				}
			}
			model.Connection.commit();
			// The dialog closes only after a successful send; on an error it stays open with its
			// entries.
			this.DialogResult = DialogResult.OK;
		}
	}
}
