/*
 * Plain data holder for one pc_Package row: id, name, icon and notes, each a protected field
 * behind a get/set property with no checks. Id stays 0 until Insert assigns one.
 */
using MiveLinDomain.Database;

namespace MiveLinDomain
{

  public class PackageBase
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

    protected string    name    = default(string);
    public string Name
    {
      get
      {
        return name;
      }
      set { name = value; }
    }

    protected string    icon    = default(string);
    public string Icon
    {
      get
      {
        return icon;
      }
      set { icon = value; }
    }

    protected string    notes    = default(string);
    public string Notes
    {
      get
      {
        return notes;
      }
      set { notes = value; }
    }


    public PackageBase()
    {
    }
  }
}
