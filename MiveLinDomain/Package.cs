/*
 * Concrete package type created by PackagePeerBase.List; its fields come from PackageBase.
 */
using MiveLinDomain.Database;

namespace MiveLinDomain
{
  public class Package : PackageBase
  {

    public Package() : base()
    {
    }


  }
}
