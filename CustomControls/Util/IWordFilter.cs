using System;

namespace Util
{
	/// <summary>
	/// The search words typed by the user, and how well each bookmark matches them.
	/// </summary>
	public interface IWordFilter
	{
		string FilterString { get; }

		/// <summary>Takes new search text; true when the filter words changed.</summary>
		bool Update(string filterString);

		/// <summary>True while there is at least one filter word.</summary>
		bool FilterIsOn { get; }

		/// <summary>The number of filter words.</summary>
		int MaxCount { get; }

		ISearchRank GetRank(long docId);
	}

	/// <summary>
	/// How many filter words a bookmark contains; ranks compare by that count.
	/// </summary>
	public interface ISearchRank : IComparable
	{
		int Count { get; }
	}
}
