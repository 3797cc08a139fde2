using System;

namespace MiveLinDomain.Database
{
	/// <summary>
	/// Tells a peer's listeners which row changed and how.
	/// </summary>
	public class ChangeEventArgs : EventArgs
	{
		public readonly ChangeAction Action;
		public readonly object Row;

		public ChangeEventArgs(ChangeAction action, object row)
		{
			Action = action;
			Row = row;
		}
	}
}
