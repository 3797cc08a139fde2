using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace MiveLinDomain.Net
{
	public enum WordExtractorStatus
	{
		NotParsed,
		Finished
	}

	/// <summary>
	/// Collects the words of a page (the text outside its tags, in lower case) with their counts,
	/// and the content of its description meta tag.
	/// </summary>
	public class WordExtractor
	{
		private static Regex skipped = new Regex(@"<!--.*?-->|<script\b.*?</script\s*>|<style\b.*?</style\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
		private static Regex tag = new Regex(@"<[^>]*>");
		private static Regex word = new Regex(@"\w+");
		private static Regex meta = new Regex(@"<meta\b[^>]*>", RegexOptions.IgnoreCase);
		private static Regex attribute = new Regex(@"([\w-]+)\s*=\s*(?:""([^""]*)""|'([^']*)'|([^\s>]+))");

		private WordExtractorStatus status = WordExtractorStatus.NotParsed;
		private Dictionary<string, int> dictionary = new Dictionary<string, int>();
		private string metaDescription = "";

		public WordExtractorStatus Status { get { return status; } }

		/// <summary>Each word with the number of times it appears, in order of first appearance.</summary>
		public Dictionary<string, int> Dictionary { get { return dictionary; } }

		/// <summary>"" when the page has no description meta tag.</summary>
		public string MetaDescription { get { return metaDescription; } }

		public void Parse(string html)
		{
			foreach(Match m in meta.Matches(html))
			{
				string name = null, content = null;
				foreach(Match a in attribute.Matches(m.Value))
				{
					string val = a.Groups[2].Value + a.Groups[3].Value + a.Groups[4].Value;
					if(a.Groups[1].Value.ToLower() == "name") name = val.ToLower();
					else if(a.Groups[1].Value.ToLower() == "content") content = val;
				}
				if(name == "description" && content != null)
				{
					metaDescription = WebUtility.HtmlDecode(content).Trim();
					break;
				}
			}

			string text = WebUtility.HtmlDecode(tag.Replace(skipped.Replace(html, " "), " ")).ToLower();
			foreach(Match m in word.Matches(text))
			{
				int count;
				dictionary.TryGetValue(m.Value, out count);
				dictionary[m.Value] = count + 1;
			}
			status = WordExtractorStatus.Finished;
		}

		/// <summary>The words, separated by single spaces, for the search column.</summary>
		public static string PrintWords(Dictionary<string, int> dictionary)
		{
			return string.Join(" ", dictionary.Keys);
		}
	}
}
