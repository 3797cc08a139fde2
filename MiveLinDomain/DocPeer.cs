/*
 * Queries and cleanup for pc_Doc rows on top of DocPeerBase's List and Delete, plus pure string
 * helpers for URIs and titles. Deletes need an open transaction and remove a document's
 * package-list rows before the document itself. GetNameFromTitle strips greeting prefixes and
 * hands off to FixName, which calls TruncateName with ever finer separators to cut long names
 * toward 40 characters.
 */
using System;
using System.Collections;
using MiveLinDomain.Database;

namespace MiveLinDomain
{
public class DocPeer : DocPeerBase
{
  public static string GetDefaultTag(Connection connection)
  {
    const string STATEMENT = "select tag from pc_Doc where rank > 0 order by id desc limit 1;";

    var results = new ResultTrap(connection.Database);
    results.execute(STATEMENT);
    
    if(results.getNumRows() > 0)
      return ConvertTool.to_String(results.getString(0, 0));
    return "";
  }

  /// <summary>
  /// The cutoff is local now minus hours, so hours 24 at noon gives noon yesterday. Each old rank-0
  /// document goes through Delete so its package-list rows go too.
  /// </summary>
  public static void DeleteUnratedOlderThan(Connection connection, int hours)
  {
    if(connection.TransactionCount == 0)
      throw new Exception("DocPeer.DeleteUnratedOlderThan called outside transaction");

    var cutoffDate = DateTime.Now - TimeSpan.FromHours(hours);
    Console.WriteLine("cutoffDate = " + ConvertTool.toDatabase(cutoffDate));
    var docs = List(connection, "where rank = 0 and lastUsed < " + ConvertTool.toDatabase(cutoffDate));
    foreach(Doc doc in docs) {
      Delete(connection, doc);
    }
  }
  
  /// <summary>
  /// Link rows are removed before the doc row so none is left naming a deleted document.
  /// </summary>
  public static void Delete(Connection connection, Doc doc)
  {
    if(connection.TransactionCount == 0)
      throw new Exception("DocPeer.Delete called outside transaction");

    // cleanup anything that depends on this Doc entry

    // cleanup packages list
    PackageListPeer.DeletePackageListByDoc(connection,doc);

    // cleanup the doc
    DocPeerBase.Delete(connection,doc);
  }

  /// <summary>
  /// Tags are sorted in memory with the current culture, ignoring case; an empty table gives an
  /// empty array.
  /// </summary>
  public static string[] GetDistinctTags(Connection connection)
  {
    const string STATEMENT = "select distinct tag from pc_Doc;";

    var results = new ResultTrap(connection.Database);
    results.execute(STATEMENT);
    
    int numRows = results.getNumRows();
    var tags = new string[numRows];
    for(int i = 0; i < numRows; i++)
      tags[i] = ConvertTool.to_String(results.getString(i, 0));

    Array.Sort(tags, new CaseInsensitiveComparer());

    return tags;
  }

  public static bool ValidateUri(string uriStr, out string errorMsg)
  {
    try {
      new Uri(uriStr);
      errorMsg = "";
      return true;
    } catch(Exception e) {
      errorMsg = e.Message;
      return false;
    }
  }

  public static string NormalizeUri(string uri)
  {
    var parsed = new Uri(uri, true);
    return parsed.AbsoluteUri;
  }

  public static string ConvertUriToName(string uri)
  {
    var parsed = new Uri(uri, true);
    return parsed.Host + parsed.LocalPath;
  }

  /// <summary>
  /// Because each pattern passed here is one capture group, Regex.Split keeps the separators as
  /// their own items. Trailing items are dropped while the total exceeds 40 or the last kept item
  /// is a separator, but the first item is never dropped. With (,): 30 characters, a comma and 20
  /// characters make 51; dropping the 20 leaves 31, then the comma goes, leaving the 30.
  /// </summary>
  private static string TruncateName(string name, string sep)
  {
    name = name.Trim();

    string[] split = System.Text.RegularExpressions.Regex.Split(name, sep);
    if(split.Length <= 1)
      return name;

    int len = name.Length;
    int i = split.Length;
    for(; i > 1 && (len > 40 || System.Text.RegularExpressions.Regex.IsMatch(split[i-1], sep)); --i)
      len -= split[i-1].Length;
    name = string.Join("", split, 0, i);

    return name;
  }

  /// <summary>
  /// Longer names go through up to three passes with finer separators, stopping once one reaches 40
  /// characters or less; after the last pass the name may still exceed 40.
  /// </summary>
  private static string FixName(string name)
  {
    name = name.Trim();

    int len = name.Length;
    if(len <= 40)
      return name;

    // Rule 1: long titles are broken in places where separators are, &
    //         if there is more than 40 chars still remaining, after the
    //         separator, truncate the title keep only the front part and
    //         get rid of the rest.
    name = TruncateName(name, @"([;:\|]|\.+ +|\.\.+|-+ +|--+|=+ +|==+|/+ +|//+| +\(+| +\[+|>+ +)");
    if(name.Length <= 40)
      return name;

    // Rule 2: if rule 1 didn't do the job, we try breaking names after the 
    //         comma again using the same method as previously.
    name = TruncateName(name, @"(,)");
    
    if(name.Length <= 40)
      return name;
    
    name = TruncateName(name, @"(\s+)");
    
    return name;
  }

  /// <summary>
  /// Prefixes are tested in array order, each once, so several can go: "Welcome to the index page
  /// News" loses "welcome to the " and then "index page ", leaving "News".
  /// </summary>
  public static string GetNameFromTitle(string title)
  {
    string name = title.Trim();
    string[] RemoveStarts = new string[] { "welcome to the ", "welcome to ", "welcome ", "index page ", "index to ", "index " };

    foreach(string s in RemoveStarts) {
      if(name.ToLower().StartsWith(s))
        name = name.Substring(s.Length).Trim();
    }

    return FixName(name);
  }

  public static IList ListByBadStatus(Connection connection)
  {
    return List(connection, "where status == 'Not found' and rank > 0 and substr(uri, -4, 4) != '.pdf' limit 9999");
  }

  public static IList ListByNotOkStatus(Connection connection)
  {
    return List(connection, "where status != 'OK' and rank > 0 and substr(uri, -4, 4) != '.pdf' limit 9999");
  }

  public static IList ListLatestAdded(Connection connection, int count)
  {
    return List(connection, "where rank > 0 order by id desc limit " + count);
  }

  public static IList ListTopRanking(Connection connection, int maxDocs)
  {
    return List(connection, "where rank > 0 order by rank desc, decay(timesUsed, lastUsed) desc limit " + maxDocs);
  }

  public static IList ListTopUsed(Connection connection, int maxDocs)
  {
    return List(connection, "where rank > 0 order by decay(timesUsed, lastUsed) desc limit " + maxDocs);
  }

  public static IList ListTopHistory(Connection connection, int maxDocs)
  {
    return List(connection, "order by lastUsed desc limit " + maxDocs);
  }
  
  /// <summary>
  /// The first match is returned when several rows share the URI, and null when none do.
  /// </summary>
  public static Doc LoadByUri(Connection connection, string uri)
  {
    string whereStr = "where uri=" + ConvertTool.toDatabase(uri);
    IList results = List(connection, whereStr);
    if(results.Count > 1) {
      return (Doc)results[0];
    }
    
    if(results.Count == 0) {
      return null;
    }
    
    return (Doc)results[0];
  }

}
}
