/*
 * Package queries beyond the base peer: distinct icons, loading a batch of ids, and lookup by
 * name. An icon counts as custom when it ends in .png, tested by SQL LIKE for whole-table queries
 * and by EndsWith in memory for a chosen set of packages. The by-id icon query reuses
 * GetPackagesByPackageIds and then removes duplicates while keeping first-seen order.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using MiveLinDomain.Database;

namespace MiveLinDomain
{
  public class PackagePeer : PackagePeerBase
  {
    private static IList GetDistinctIconsWhere(Connection connection, string where)
    {
      // The clause is appended verbatim, and an empty one lists the icons of every package.
      string sql = "select distinct icon from pc_Package " + where + ";";
      var results = new ResultTrap(connection.Database);
      results.execute(sql);
      
      int numRows = results.getNumRows();
      IList icons = new ArrayList();
      for(int i=0; i<numRows; i++) {
        icons.Add(ConvertTool.to_String(results.getString(i, 0)));
      }
      
      return icons;
    }

    public static IList GetDistinctCustomIcons(Connection connection)
    {
      return GetDistinctIconsWhere(connection, "where icon like '%.png'");
    }

    public static IList GetDistinctIcons(Connection connection)
    {
      return GetDistinctIconsWhere(connection, "");
    }

    public static IList GetDistinctCustomIconsByPackageIds(Connection connection, IList packageIds)
    {
      IList packages = GetPackagesByPackageIds(connection, packageIds);
      IList distinctIcons = new ArrayList();
      foreach(Package p in packages) {
        if(p.Icon.EndsWith(".png") && !distinctIcons.Contains(p.Icon))
          distinctIcons.Add(p.Icon);
      }
      return distinctIcons;
    }

    public static IList GetPackagesByPackageIds(Connection connection, IList packageIds)
    {
      // Used as a set of ids already seen; the stored value 1 is never read.
      IDictionary dict = new HybridDictionary(10);
      IList packages = new ArrayList();

      // Each id is loaded only once, and packages keep the order of first appearance. Load
      // returns null for an id with no package row, and such an id is left out.
      foreach(long packageId in packageIds) {
        if(!dict.Contains(packageId)) {
          Package package = Load(connection, packageId);
          if(package != null) packages.Add(package);
          dict[packageId] = 1;
        }
      }

      return packages;
    }

    /// <summary>
    /// Returns the first row when several share the name, and null when none do.
    /// </summary>
    public static Package LoadByName(Connection connection, string name)
    {
      string whereStr = "where name=" + ConvertTool.toDatabase(name);
      IList results = List(connection, whereStr);

      if(results.Count == 0) {
        return null;
      }
      
      return (Package)results[0];
    }
  }
}
