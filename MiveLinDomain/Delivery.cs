using System;

namespace MiveLinDomain
{
	/// <summary>
	/// Plain state for a pc_Delivery row: a package mailed to a contact.
	/// </summary>
	public class DeliveryBase
	{
		protected long id;
		protected long package;
		protected long contact;
		protected string subject;
		protected string message;
		protected string style;
		protected DateTime time;

		public long Id
		{
			get { return id; }
			set { id = value; }
		}

		public long Package
		{
			get { return package; }
			set { package = value; }
		}

		public long Contact
		{
			get { return contact; }
			set { contact = value; }
		}

		public string Subject
		{
			get { return subject; }
			set { subject = value; }
		}

		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		public string Style
		{
			get { return style; }
			set { style = value; }
		}

		public DateTime Time
		{
			get { return time; }
			set { time = value; }
		}
	}

	public class Delivery : DeliveryBase
	{
		/// <summary>How much of each bookmark a mail shows.</summary>
		public enum EmailStyle { Default, ALL, CAPTIONS }
	}
}
