/*
 * Contract for components that carry a license key, which can be read and set as a string.
 */
namespace MeldaBex.Smtp
{
    public interface ILicensedComponent
    {
        string LicenseKey { get; set; }
    }
}
