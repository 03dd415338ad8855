/*
 * Declares the Windows Installer calls the setup needs, along with the numeric codes they take and
 * return. It covers listing products, reading product and package properties, choosing the
 * installer's own UI or routing its messages to a managed handler, and running an install. Most
 * calls report a Windows error code. The nested enums name the bit flags, message kinds, dialog
 * results and the field positions of parsed progress and common-data messages.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Nortalor.Installer.Utils
{
  /// <summary>
  /// Windows Installer (msi.dll) entry points and their documented values, shared by the setup
  /// program and the registry editor.
  /// </summary>
  public class MSIInterop {
    /// <summary>
    /// Returns an error code: callers call it with indexes 0, 1, 2 and so on until it returns
    /// ERROR_NO_MORE_ITEMS (259).
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiEnumProductsW")]
    public static extern int MsiEnumProducts(int iProductIndex, StringBuilder lpProductBuf);

    /// <summary>
    /// When the buffer is too small, it returns ERROR_MORE_DATA and sets pcchValueBuf to the length
    /// needed. The caller then retries with a larger buffer.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiGetProductInfoW")]
    public static extern MsiErrorCodes MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref int pcchValueBuf);

    /// <summary>
    /// The handle it returns must be released with MsiCloseHandle.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiOpenPackageExW")]
    public static extern MsiErrorCodes MsiOpenPackageEx(string szPackagePath, MsiOpenPackageFlags dwOptions, out IntPtr hProduct);

    [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiGetPropertyW")]
    public static extern MsiErrorCodes MsiGetProperty(IntPtr hInstall, string szName, StringBuilder szValueBuf, ref int pcchValueBuf);

    [DllImport("msi.dll", EntryPoint = "MsiCloseHandle")]
    public static extern MsiErrorCodes MsiCloseHandle(IntPtr hAny);

    /// <summary>
    /// Returns the previous UI level, so a caller can restore it.
    /// </summary>
    [DllImport("msi.dll", EntryPoint = "MsiSetInternalUI")]
    public static extern INSTALLUILEVEL MsiSetInternalUI(INSTALLUILEVEL dwUILevel, IntPtr phWnd);

    /// <summary>
    /// Unmanaged code keeps only a pointer to the handler. The caller must keep the delegate
    /// referenced while messages can still arrive, or the garbage collector may free it. The call
    /// returns the previous handler.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiSetExternalUIW")]
    public static extern InstallUIHandler MsiSetExternalUI(InstallUIHandler puiHandler, INSTALLLOGMODE dwMessageFilter, IntPtr pvContext);

    [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiInstallProductW")]
    public static extern MsiErrorCodes MsiInstallProduct(string szPackagePath, string szCommandLine);

    /// <summary>
    /// The handler's return value answers the message. DoNotHandle (0) lets the installer's own UI
    /// handle it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Unicode)]
    public delegate IDVALUES InstallUIHandler(IntPtr context, uint messageType, [MarshalAs(UnmanagedType.LPWStr)] string message);

    public enum MsiErrorCodes : uint {
      ERROR_SUCCESS = 0,
      ERROR_FILE_NOT_FOUND = 2,
      ERROR_INVALID_HANDLE = 6,
      ERROR_INVALID_PARAMETER = 87,
      ERROR_MORE_DATA = 234,
      ERROR_NO_MORE_ITEMS = 259,
      ERROR_INSTALL_USEREXIT = 1602,
      ERROR_INSTALL_FAILURE = 1603,
      ERROR_UNKNOWN_PRODUCT = 1605,
      ERROR_UNKNOWN_PROPERTY = 1608,
      ERROR_INSTALL_ALREADY_RUNNING = 1618,
      ERROR_INSTALL_PACKAGE_OPEN_FAILED = 1619,
      ERROR_INSTALL_PACKAGE_INVALID = 1620,
      ERROR_SUCCESS_REBOOT_INITIATED = 1641,
      ERROR_SUCCESS_REBOOT_REQUIRED = 3010
    }

    /// <summary>
    /// Values 0 to 5 pick one level, and the higher bits are modifiers ORed onto it, e.g.
    /// INSTALLUILEVEL_NONE | INSTALLUILEVEL_HIDECANCEL is 0x22.
    /// </summary>
    [Flags]
    public enum INSTALLUILEVEL {
      INSTALLUILEVEL_NOCHANGE = 0,
      INSTALLUILEVEL_DEFAULT = 1,
      INSTALLUILEVEL_NONE = 2,
      INSTALLUILEVEL_BASIC = 3,
      INSTALLUILEVEL_REDUCED = 4,
      INSTALLUILEVEL_FULL = 5,
      INSTALLUILEVEL_HIDECANCEL = 0x20,
      INSTALLUILEVEL_PROGRESSONLY = 0x40,
      INSTALLUILEVEL_ENDDIALOG = 0x80,
      INSTALLUILEVEL_SOURCERESONLY = 0x100,
      INSTALLUILEVEL_UACONLY = 0x200
    }

    /// <summary>
    /// The filter given to MsiSetExternalUI: only message kinds whose bits are set reach the
    /// handler.
    /// </summary>
    [Flags]
    public enum INSTALLLOGMODE {
      INSTALLLOGMODE_FATALEXIT = 0x1,
      INSTALLLOGMODE_ERROR = 0x2,
      INSTALLLOGMODE_WARNING = 0x4,
      INSTALLLOGMODE_USER = 0x8,
      INSTALLLOGMODE_INFO = 0x10,
      INSTALLLOGMODE_FILESINUSE = 0x20,
      INSTALLLOGMODE_RESOLVESOURCE = 0x40,
      INSTALLLOGMODE_OUTOFDISKSPACE = 0x80,
      INSTALLLOGMODE_ACTIONSTART = 0x100,
      INSTALLLOGMODE_ACTIONDATA = 0x200,
      INSTALLLOGMODE_PROGRESS = 0x400,
      INSTALLLOGMODE_COMMONDATA = 0x800,
      INSTALLLOGMODE_INITIALIZE = 0x1000,
      INSTALLLOGMODE_TERMINATE = 0x2000,
      INSTALLLOGMODE_SHOWDIALOG = 0x4000,
      INSTALLLOGMODE_RMFILESINUSE = 0x2000000
    }

    /// <summary>
    /// Each kind takes up the high byte only, so the lower bits of a received messageType can carry
    /// other flags and must be masked off before comparing.
    /// </summary>
    public enum INSTALLMESSAGE {
      INSTALLMESSAGE_FATALEXIT = 0x00000000,
      INSTALLMESSAGE_ERROR = 0x01000000,
      INSTALLMESSAGE_WARNING = 0x02000000,
      INSTALLMESSAGE_USER = 0x03000000,
      INSTALLMESSAGE_INFO = 0x04000000,
      INSTALLMESSAGE_FILESINUSE = 0x05000000,
      INSTALLMESSAGE_RESOLVESOURCE = 0x06000000,
      INSTALLMESSAGE_OUTOFDISKSPACE = 0x07000000,
      INSTALLMESSAGE_ACTIONSTART = 0x08000000,
      INSTALLMESSAGE_ACTIONDATA = 0x09000000,
      INSTALLMESSAGE_PROGRESS = 0x0A000000,
      INSTALLMESSAGE_COMMONDATA = 0x0B000000,
      INSTALLMESSAGE_INITIALIZE = 0x0C000000,
      INSTALLMESSAGE_TERMINATE = 0x0D000000,
      INSTALLMESSAGE_SHOWDIALOG = 0x0E000000,
      INSTALLMESSAGE_RMFILESINUSE = 0x19000000
    }

    public enum IDVALUES {
      IDERROR = -1,
      DoNotHandle = 0,
      IDOK = 1,
      IDCANCEL = 2,
      IDABORT = 3,
      IDRETRY = 4,
      IDIGNORE = 5,
      IDYES = 6,
      IDNO = 7
    }

    /// <summary>
    /// Field 1 of an INSTALLMESSAGE_COMMONDATA message.
    /// </summary>
    public enum CommonDataAction {
      Language = 0,
      Caption = 1,
      CancelShow = 2
    }

    /// <summary>
    /// Index of a COMMONDATA field in the parsed array (field number less one).
    /// </summary>
    public enum CommonDataParams {
      ActionCode = 0,
      Data = 1
    }

    /// <summary>
    /// Field 1 of an INSTALLMESSAGE_PROGRESS message.
    /// </summary>
    public enum ProgressAction {
      Reset = 0,
      ActionInfo = 1,
      ProgressReport = 2,
      ProgressAddition = 3
    }

    /// <summary>
    /// Index of a PROGRESS field in the parsed array (field number less one); each sub-type names
    /// its own fields.
    /// </summary>
    public enum ProgressParams {
      /// <summary>
      /// Several names share index 1 (and 2) because the field's meaning depends on the sub-type in
      /// field 1. For example, Total is read for Reset, and TickCount for ProgressReport.
      /// </summary>
      MessageSubType = 0,
      Total = 1,
      TickCount = 1,
      Increment = 1,
      NewTotal = 1,
      Direction = 2,
      Enabled = 2,
      ScriptInProgress = 3
    }
  }

  /// <summary>
  /// Each name is the Windows Installer product property it reads.
  /// </summary>
  public enum MsiPropertyName {
    ProductName,
    LocalPackage,
    InstallLocation
  }

  /// <summary>
  /// IgnoreMachineState opens the package without checking what is already installed on the
  /// machine.
  /// </summary>
  public enum MsiOpenPackageFlags {
    None = 0,
    IgnoreMachineState = 1
  }
}
