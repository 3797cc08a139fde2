/*
 * Static data access for pc_Package rows holding id, name, icon and notes. List selects with a
 * caller-supplied clause and maps each row to a Package; Load narrows it to one id, and ListIds
 * returns only ids. Writes require connection.TransactionCount above 0. Each write raises its
 * static before event, runs the SQL, then raises the after event, which is skipped when execute
 * throws. Values are formatted by ConvertTool.toDatabase.
 */
using System;
using System.Collections;
using System.Text;
using MiveLinDomain.Database;

namespace MiveLinDomain
{
  public class PackagePeerBase
  {
    /// <summary>
    /// These static events are shared by every caller of this peer, and a handler stays attached
    /// until removed.
    /// </summary>
    public static event ClearingEventHandler Clearing;
    public static event ClearedEventHandler Cleared;
    public static event InsertingEventHandler Inserting;
    public static event InsertedEventHandler Inserted;
    public static event UpdatingEventHandler Updating;
    public static event UpdatedEventHandler Updated;
    public static event DeletingEventHandler Deleting;
    public static event DeletedEventHandler Deleted;

    /// <summary>
    /// Unlike LoadByName in PackagePeer, a duplicate here throws; no row gives null, which
    /// PackagePeer.GetPackagesByPackageIds relies on to skip missing ids.
    /// </summary>
    public static Package Load(Connection connection, long id)
    {
      string whereStr = "where id=" + id;
      IList results = List(connection, whereStr);
      if(results.Count > 1) {
        throw new Exception("PackagePeerBase.Load: id " + id + " is not unique!");
      }
      
      if(results.Count == 0) {
        return null;
      }
      
      return (Package)results[0];
    }
    public static void Insert(Connection connection, PackageBase obj)
    {
      if(connection.TransactionCount == 0)
        throw new Exception("PackagePeerBase.Insert called outside transaction");
      
      StringBuilder sb = new StringBuilder("insert into pc_Package (id, name, icon, notes) values (");
      // The id is drawn from the connection before any values are appended, so the row and the
      // object carry the same new id and any earlier Id is lost.
      obj.Id = connection.generateId();
      sb.Append(ConvertTool.toDatabase(obj.Id) + ",");
      sb.Append(ConvertTool.toDatabase(obj.Name) + ",");
      sb.Append(ConvertTool.toDatabase(obj.Icon) + ",");
      sb.Append(ConvertTool.toDatabase(obj.Notes) + ");");
      // This fires after the statement text is fixed, so a handler changing obj can't alter what
      // is inserted.
      if(Inserting != null) Inserting(new ChangeEventArgs(ChangeAction.Inserting, obj));
      connection.Database.execute(sb.ToString());
      if(Inserted != null) Inserted(new ChangeEventArgs(ChangeAction.Inserted, obj));
    }
    public static void Update(Connection connection, PackageBase obj)
    {
      if(connection.TransactionCount == 0)
        throw new Exception("PackagePeerBase.Update called outside transaction");

      StringBuilder sb = new StringBuilder("update pc_Package set ");
      sb.Append("name=" + ConvertTool.toDatabase(obj.Name) + ",");
      sb.Append("icon=" + ConvertTool.toDatabase(obj.Icon) + ",");
      sb.Append("notes=" + ConvertTool.toDatabase(obj.Notes) + " ");
      // Id picks the row and isn't itself updated; an id with no row changes nothing.
      sb.Append("where id=" + obj.Id + ";");
      if(Updating != null) Updating(new ChangeEventArgs(ChangeAction.Updating, obj));
      connection.Database.execute(sb.ToString());
      if(Updated != null) Updated(new ChangeEventArgs(ChangeAction.Updated, obj));
    }
    public static void Delete(Connection connection, PackageBase obj)
    {
      if(connection.TransactionCount == 0)
        throw new Exception("PackagePeerBase.Delete called outside transaction");
      
      string sqlStr = "delete from pc_Package where id=" + ConvertTool.toDatabase(obj.Id);
      if(Deleting != null) Deleting(new ChangeEventArgs(ChangeAction.Deleting, obj));
      connection.Database.execute(sqlStr);
      if(Deleted != null) Deleted(new ChangeEventArgs(ChangeAction.Deleted, obj));
    }

    /// <summary>
    /// Removes every package row at once without per-row Deleting or Deleted events.
    /// </summary>
    public static void Clear(Connection connection)
    {
      if(connection.TransactionCount == 0)
        throw new Exception("PackagePeerBase.Clear called outside transaction");
      
      string sqlStr = "delete from pc_Package;";
      if(Clearing != null) Clearing();
      connection.Database.execute(sqlStr);
      if(Cleared != null) Cleared();
    }

    /// <summary>
    /// Each row becomes a Package typed as PackageBase, so the casts in Load and LoadByName
    /// succeed. Columns are read by position in the select order.
    /// </summary>
    public static IList List(Connection connection, string where)
    {
      string sql = "select id, name, icon, notes from pc_Package " + where + ";";
      var results = new ResultTrap(connection.Database);
      results.execute(sql);
      
      int numRows = results.getNumRows();
      ArrayList objs = new ArrayList(numRows);
      for(int i=0; i<numRows; i++) {
        PackageBase obj = new Package();
        obj.Id = ConvertTool.to_long(results.getLong(i, 0));
        obj.Name = ConvertTool.to_String(results.getString(i, 1));
        obj.Icon = ConvertTool.to_String(results.getString(i, 2));
        obj.Notes = ConvertTool.to_String(results.getString(i, 3));
        objs.Add(obj);
      }
      
      return objs;
    }

    /// <summary>
    /// Ids come back as getLong gives them, without List's to_long conversion.
    /// </summary>
    public static IList ListIds(Connection connection, string where)
    {
      string sql = "select id from pc_Package " + where + ";";
      var results = new ResultTrap(connection.Database);
      results.execute(sql);
      
      int numRows = results.getNumRows();
      ArrayList objs = new ArrayList(numRows);
      for(int i=0; i<numRows; i++) {
        objs.Add(results.getLong(i, 0));
      }
      
      return objs;
    }
  }
}
