/*
 * Holds one pc_Doc row as plain fields behind get/set properties with no checks; DocPeerBase fills
 * and reads them.
 */
using System;
using System.Drawing;

namespace MiveLinDomain
{
	public class DocBase
	{
		protected long id;
		protected string name;
		protected string description;
		protected string uri;
		/// <summary>
		/// image has no property, and DocPeerBase reads and writes it only by id through LoadImage
		/// and UpdateImage, so this field is never filled by the shown code.
		/// </summary>
		protected Image image;
		/// <summary>
		/// Stays DateTime.MinValue until set.
		/// </summary>
		protected DateTime lastUsed;
		protected double timesUsed;
		protected int rank;
		protected string tag;
		protected string note;
		/// <summary>
		/// search likewise has no property; its column is read and written only by id through
		/// LoadSearch and UpdateSearch.
		/// </summary>
		protected string search;
		protected string status;
		
		public long Id
		{
			set
			{
				id = value;
			}
			get
			{
				return id;
			}
		}
		
		public string Name
		{
			set
			{
				name = value;
			}
			get
			{
				return name;
			}
		}
		
		public string Description
		{
			set
			{
				description = value;
			}
			get
			{
				return description;
			}
		}
		
		public string Uri
		{
			set
			{
				uri = value;
			}
			get
			{
				return uri;
			}
		}
		
		public DateTime LastUsed
		{
			set
			{
				lastUsed = value;
			}
			get
			{
				return lastUsed;
			}
		}
		
		public double TimesUsed
		{
			set
			{
				timesUsed = value;
			}
			get
			{
				return timesUsed;
			}
		}
		
		public int Rank
		{
			set
			{
				rank = value;
			}
			get
			{
				return rank;
			}
		}
		
		public string Tag
		{
			set
			{
				tag = value;
			}
			get
			{
				return tag;
			}
		}
		
		public string Note
		{
			set
			{
				note = value;
			}
			get
			{
				return note;
			}
		}
		
		public string Status
		{
			set
			{
				status = value;
			}
			get
			{
				return status;
			}
		}
	}
}
