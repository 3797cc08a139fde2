namespace MiveLinDomain
{
	/**
	* This is the value class for an Unique Id table row.
	*/
	public class UniqueIdBase
	{
		/// <summary>
		/// Fields map onto the id and nextid columns of pc_UniqueId.
		/// </summary>
		protected long id;
		protected long nextid;

		/// <prop>void (long v)</prop> Gets or sets the database .id value.
		public long Id
		{
			get{ return id; }
			set{ id = value; }
		}

		/// <prop>void (long v)</prop> Gets or sets the database .nextid value.
		public long Nextid
		{
			get{ return nextid; }
			set{ nextid = value; }
		}

	} // class

	/**
	* A pc_UniqueId table row.
	*/
	public class UniqueId : UniqueIdBase
	{
	} // class

}
