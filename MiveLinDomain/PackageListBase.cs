/*
 * Data holder for one pc_PackageList row linking a document id to a package id. The properties do
 * no checks, and Id stays 0 until Insert assigns one.
 */
using MiveLinDomain.Database;

namespace MiveLinDomain
{

  public class PackageListBase
  {
    protected long    id    = default(long);
    public long Id
    {
      get
      {
        return id;
      }
      set { id = value; }
    }

    protected long    doc    = default(long);
    public long Doc
    {
      get
      {
        return doc;
      }
      set { doc = value; }
    }

    protected long    package    = default(long);
    public long Package
    {
      get
      {
        return package;
      }
      set { package = value; }
    }


    public PackageListBase()
    {
    }
  }
}
