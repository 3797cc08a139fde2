using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using static MiveLinDomain.Delivery;

namespace Client
{
	/// <summary>
	/// Waits for an answer from the email server
	/// </summary>
	public class EmailServerWaiter
    {
		private string subject;
		private string message;
		private IList packagesToSend;
		private IList contacts;
		private EmailStyle style;
		private EmailServer emailServer;
		/// <summary>
		/// Stays null until SendPackages has run, and is null again after a send that did not
		/// throw.
		/// </summary>
		private string errorMessage;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="emailServer">The object through which the emails are sent</param>
		/// <param name="subject">Subject of the mail</param>
		/// <param name="message">Optional extra message</param>
		/// <param name="packagesToSend">A list of Emailable objects, packages or annotations</param>
		/// <param name="contacts">List of email addresses of the recepiants</param>
		/// <param name="style">Settings for the sending method, packaging and encoding</param>
		public EmailServerWaiter(EmailServer emailServer, string subject, string message, IList packagesToSend, IList contacts, EmailStyle style)
		{
			this.emailServer = emailServer;
			this.subject = subject;
			this.message = message;
			this.packagesToSend = packagesToSend;
			this.contacts = contacts;
			this.style = style;
		}

		/// <summary>
		/// Optional extra message
		/// </summary>
		public string Message
		{
			get { return message; }
		}

		/// <summary>
		/// Subject of the mail
		/// </summary>
		public string Subject
		{
			get { return subject; }
		}

		/// <summary>
		/// Settings for the sending method, packaging and encoding
		/// </summary>
		public EmailStyle Style
		{
			get { return style; }
		}

		/// <summary>
		/// List of email addresses of the recepiants
		/// </summary>
		public IList Contacts
		{
			get { return contacts; }
		}

		/// <summary>
		/// A list of Emailable objects, packages or annotations
		/// </summary>
		public IList PackagesToSend
		{
			get { return packagesToSend; }
		}

		/// <summary>
		/// Error message thrown probably by email server element
		/// </summary>
		public string ErrorMessage
		{
			get { return errorMessage; }
		}

        /// <summary>
        /// Sends the packages through the peer email server or, when that is
        /// not in use, through the local one, and records any error message
        /// </summary>
        public void SendPackages()
		{
			try
			{
				// The flag is read once per call, so exactly one of the two send paths runs.
				if (emailServer.UsePeerEmailServer)
				{
					emailServer.SendPackagesRemote(subject, message, packagesToSend, contacts, style);
				}
				else
				{
					emailServer.SendPackagesLocal(subject, message, packagesToSend, contacts, style);
				}
				// Cleared only after a send returns without throwing, so a successful call after
				// an earlier failure reports no error.
				errorMessage = null;
			}
			catch (ThreadAbortException)
			{
				// ThreadAbortException is rethrown by the runtime at the end of this catch unless
				// Thread.ResetAbort is called, so the message is set but the abort still
				// propagates to the caller of SendPackages.
				errorMessage = "Email operation timed out";
			}
			catch (Exception exc)
			{
				// Any other failure from either send path is reduced to its message text; the
				// exception itself is not kept.
				errorMessage = exc.Message;
			}
		}
	}
}
