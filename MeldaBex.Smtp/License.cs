using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;

namespace MeldaBex.Smtp
{
  internal class License : System.ComponentModel.License
  {

    private string key;

    public License(string key)
    {
      this.key = key;
    }

    public override string LicenseKey
    {
      get
      {
        return key;
      }
    }

    public override void Dispose()
    {
    }
  }

  /// <summary>
  /// A license is granted only when a context is present and the key is valid. Otherwise GetLicense
  /// returns null, LicenseManager.Validate throws, and Authenticate returns null.
  /// </summary>
  internal class Provider : LicenseProvider
  {

    //This function validates the key and is called
    //by the component
    protected virtual bool IsKeyValid(string key)
    {
      if (key == "LICENSE-KEY-PLACEHOLDER")
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    public override System.ComponentModel.License GetLicense(LicenseContext context, System.Type t, object instance, bool allowExceptions)
    {
      ILicensedComponent comp;
      License lic = null;


      // The instance must implement ILicensedComponent, or this cast throws.
      comp = (ILicensedComponent)instance;
      if (context != null)
      {
        if (IsKeyValid(comp.LicenseKey))
        {
          lic = new License(comp.LicenseKey);
        }
      }


      return lic;

    }


    public static License Authenticate(System.Type t, object instance)
    {
      //Get the component provider and get a license.
      //If License is null it means this is not a licensed version.

      try
      {

        License lic;
        lic = (License)LicenseManager.Validate(t, instance);
        return lic;
      }
      catch (System.Exception e)
      {
        return null;

      }
    }
  }

}
