namespace MiveLinDomain
{
	/** This is the value class for a pc_Property row.
	*
	*/
	public class PropertyBase
	{
		/// <summary>
		/// Field values map one-to-one onto the id, name and val columns of pc_Property.
		/// </summary>
		protected long id;
		protected string name;
		protected string val;

		/// <prop>void (long v)</prop> Gets or sets internal database id value.
		public long Id
		{
			get{ return id; }
			set{ id = value; }
		}

		/// <prop>void (string v)</prop> Gets or sets the .name value.
		public string Name
		{
			get{ return name; }
			set{ name = value; }
		}

		/// <prop>void (string v)</prop> Gets or sets the .val value.
		public string Val
		{
			get{ return val; }
			set{ val = value; }
		}

	}

	/** A pc_Property row. */
	public class Property : PropertyBase
	{
	}
}
