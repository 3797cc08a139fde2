using System;
using MiveLinDomain;
using MiveLinDomain.Database;

namespace Util
{
	/// <summary>
	/// Splits the search text at white space into lower-case words. A bookmark's rank counts the
	/// words found anywhere in its name, tag, note, description, address or page words.
	/// </summary>
	public class SimpleWordFilter : IWordFilter
	{
		private class SearchRank : ISearchRank
		{
			private int count;

			public SearchRank(int count)
			{
				this.count = count;
			}

			public int Count { get { return count; } }

			public int CompareTo(object obj)
			{
				return count.CompareTo(((ISearchRank)obj).Count);
			}
		}

		private Model model;
		private string filterString = "";
		private string[] words = new string[0];

		public SimpleWordFilter(Model model)
		{
			this.model = model;
		}

		public string FilterString { get { return filterString; } }

		public bool Update(string filterString)
		{
			this.filterString = filterString;
			string[] newWords = filterString.ToLower().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if(string.Join(" ", newWords) == string.Join(" ", words)) return false;
			words = newWords;
			return true;
		}

		public bool FilterIsOn { get { return words.Length > 0; } }

		public int MaxCount { get { return words.Length; } }

		/// <summary>
		/// With the filter off every bookmark matches, with a count of 1.
		/// </summary>
		public ISearchRank GetRank(long docId)
		{
			if(!FilterIsOn) return new SearchRank(1);

			ResultTrap result = new ResultTrap(model.Connection.Database);
			result.execute("select name, tag, note, description, uri, search from pc_Doc where id=?", docId);
			if(result.getNumRows() == 0) return new SearchRank(0);

			string text = "";
			for(int col = 0; col < 6; col++) text += " " + result.getString(0, col);
			text = text.ToLower();

			int count = 0;
			foreach(string word in words)
			{
				if(text.IndexOf(word, StringComparison.Ordinal) >= 0) count++;
			}
			return new SearchRank(count);
		}
	}
}
