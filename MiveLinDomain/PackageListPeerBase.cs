/*
 * Static data access for pc_PackageList rows linking a document id to a package id. List runs a
 * select with a caller-supplied clause and maps each row to a PackageList, and Load narrows it to
 * one id. Insert, Update, Delete and Clear each require connection.TransactionCount above 0. Each
 * raises a static before event, executes the SQL, then raises the after event, so the after event
 * is skipped when execute throws.
 */
using System;
using System.Collections;
using System.Text;
using MiveLinDomain.Database;

namespace MiveLinDomain
{
  public class PackageListPeerBase
  {
    /// <summary>
    /// The events are static, so handlers see changes made through every connection and stay
    /// subscribed until removed.
    /// </summary>
    public static event ClearingEventHandler Clearing;
    public static event ClearedEventHandler Cleared;
    public static event InsertingEventHandler Inserting;
    public static event InsertedEventHandler Inserted;
    public static event UpdatingEventHandler Updating;
    public static event UpdatedEventHandler Updated;
    public static event DeletingEventHandler Deleting;
    public static event DeletedEventHandler Deleted;

    public static PackageList Load(Connection connection, long id)
    {
      // More than one row for the id throws; no row gives null, so callers must check for it.
      string whereStr = "where id=" + id;
      IList results = List(connection, whereStr);
      if(results.Count > 1) {
        throw new Exception("PackageListPeerBase.Load: id " + id + " is not unique!");
      }
      
      if(results.Count == 0) {
        return null;
      }
      
      return (PackageList)results[0];
    }
    public static void Insert(Connection connection, PackageListBase obj)
    {
      if(connection.TransactionCount == 0)
        throw new Exception("PackageListPeerBase.Insert called outside transaction");
      
      StringBuilder sb = new StringBuilder("insert into pc_PackageList (id, doc, package) values (");
      // A fresh id from the connection overwrites any Id the object had, and the caller's object
      // keeps it after the call.
      obj.Id = connection.generateId();
      sb.Append(ConvertTool.toDatabase(obj.Id) + ",");
      sb.Append(ConvertTool.toDatabase(obj.Doc) + ",");
      sb.Append(ConvertTool.toDatabase(obj.Package) + ");");
      // The statement is built before Inserting fires, so changes a handler makes to obj don't
      // reach this insert.
      if(Inserting != null) Inserting(new ChangeEventArgs(ChangeAction.Inserting, obj));
      connection.Database.execute(sb.ToString());
      if(Inserted != null) Inserted(new ChangeEventArgs(ChangeAction.Inserted, obj));
    }
    public static void Update(Connection connection, PackageListBase obj)
    {
      if(connection.TransactionCount == 0)
        throw new Exception("PackageListPeerBase.Update called outside transaction");

      StringBuilder sb = new StringBuilder("update pc_PackageList set ");
      sb.Append("doc=" + ConvertTool.toDatabase(obj.Doc) + ",");
      sb.Append("package=" + ConvertTool.toDatabase(obj.Package) + " ");
      sb.Append("where id=" + obj.Id + ";");
      if(Updating != null) Updating(new ChangeEventArgs(ChangeAction.Updating, obj));
      connection.Database.execute(sb.ToString());
      if(Updated != null) Updated(new ChangeEventArgs(ChangeAction.Updated, obj));
    }
    public static void Delete(Connection connection, PackageListBase obj)
    {
      if(connection.TransactionCount == 0)
        throw new Exception("PackageListPeerBase.Delete called outside transaction");
      
      string sqlStr = "delete from pc_PackageList where id=" + ConvertTool.toDatabase(obj.Id);
      if(Deleting != null) Deleting(new ChangeEventArgs(ChangeAction.Deleting, obj));
      connection.Database.execute(sqlStr);
      if(Deleted != null) Deleted(new ChangeEventArgs(ChangeAction.Deleted, obj));
    }

    public static void Clear(Connection connection)
    {
      if(connection.TransactionCount == 0)
        throw new Exception("PackageListPeerBase.Clear called outside transaction");
      
      string sqlStr = "delete from pc_PackageList;";
      // Clear events carry no arguments and name no row.
      if(Clearing != null) Clearing();
      connection.Database.execute(sqlStr);
      if(Cleared != null) Cleared();
    }

    /// <summary>
    /// The where text is appended verbatim after the table name, so it may hold order or limit
    /// clauses too, and an empty string lists every row. Rows become PackageList objects so Load's
    /// cast succeeds.
    /// </summary>
    public static IList List(Connection connection, string where)
    {
      string sql = "select id, doc, package from pc_PackageList " + where + ";";
      var results = new ResultTrap(connection.Database);
      results.execute(sql);
      
      int numRows = results.getNumRows();
      ArrayList objs = new ArrayList(numRows);
      for(int i=0; i<numRows; i++) {
        PackageListBase obj = new PackageList();
        obj.Id = ConvertTool.to_long(results.getLong(i, 0));
        obj.Doc = ConvertTool.to_long(results.getLong(i, 1));
        obj.Package = ConvertTool.to_long(results.getLong(i, 2));
        objs.Add(obj);
      }
      
      return objs;
    }

    /// <summary>
    /// Ids are added as getLong returns them, without the to_long conversion that List applies.
    /// </summary>
    public static IList ListIds(Connection connection, string where)
    {
      string sql = "select id from pc_PackageList " + where + ";";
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
