/*
 * Concrete link type created by PackageListPeerBase.List; its fields come from PackageListBase.
 */
using MiveLinDomain.Database;

namespace MiveLinDomain
{
  public class PackageList : PackageListBase
  {

    public PackageList() : base()
    {
    }


  }
}
