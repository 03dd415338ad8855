using System.Text;
using static Nortalor.Installer.Utils.MSIInterop;

namespace RegeditSharp.Utils;

/// <summary>
/// What Windows Installer knows of installed products.
/// </summary>
internal static class MSIUtils
{
    /// <summary>
    /// Each name is the Windows Installer property it reads.
    /// </summary>
    public enum MsiPropertyName
    {
        Publisher,
        ProductIcon,
        ProductName,
        InstallLocation
    }

    /// <summary>
    /// The product code of the installed product named appCode (any case), or null.
    /// </summary>
    public static string? GetMSIProductCode(string appCode)
    {
        StringBuilder buffer = new StringBuilder(39);
        for (int index = 0; MsiEnumProducts(index, buffer) == (int)MsiErrorCodes.ERROR_SUCCESS; index++)
        {
            string productCode = buffer.ToString();
            if (string.Equals(GetMSIProperty(productCode, MsiPropertyName.ProductName), appCode, StringComparison.OrdinalIgnoreCase))
            {
                return productCode;
            }
        }
        return null;
    }

    public static string? GetMSIProperty(string productCode, MsiPropertyName property)
    {
        int length = 0;
        if (MsiGetProductInfo(productCode, property.ToString(), null, ref length) != MsiErrorCodes.ERROR_SUCCESS) return null;
        StringBuilder buffer = new StringBuilder(length + 1);
        length = buffer.Capacity;
        return MsiGetProductInfo(productCode, property.ToString(), buffer, ref length) == MsiErrorCodes.ERROR_SUCCESS ? buffer.ToString() : null;
    }

    public static string? GetMSITargetPath(string productCode) => GetMSIProperty(productCode, MsiPropertyName.InstallLocation);
}
