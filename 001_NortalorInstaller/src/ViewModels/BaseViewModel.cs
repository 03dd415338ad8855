/*
 * Shared base for the installer's view models. SetProperty raises PropertyChanged only when a
 * value really changes, and the class also exposes the MainWindow with its navigation Frame, the
 * localized strings, and helpers that read the command line and the running exe name. It queries
 * Windows Installer through MSIInterop: GetMSIProductCode walks the installed products and uses
 * GetMSIProperty to find the one named nortalor. GetInstalledMSIProduct chains those two calls to
 * open that product's cached package. ExtractEmbeddedResourceInFile copies a resource of the entry
 * assembly to disk.
 */
using Nortalor.Installer.Controls;
using Nortalor.Installer.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using RegeditSharp.Global;
using Microsoft.Win32;
using Nortalor.Installer.Utils;
using System.IO;
using Nortalor.Installer.Strings;
using RegeditSharp.Utils;

namespace Nortalor.Installer.ViewModels {
  public class BaseViewModel : INotifyPropertyChanged, IDisposable {
    /// <summary>
    /// Win32 return codes; of these, only ERROR_SUCCESS is used here, as the loop condition of
    /// GetMSIProductCode.
    /// </summary>
    internal const int ERROR_NO_MORE_ITEMS = 259;
    internal const int ERROR_MORE_DATA = 234;
    internal const int ERROR_SUCCESS = 0;

    /// <summary>
    /// Chosen by the bitness of the operating system, not of the running process, so a 32-bit
    /// process on 64-bit Windows still picks the x64 package.
    /// </summary>
    protected string MSI_RESOURCE_NAME => Environment.Is64BitOperatingSystem ? "NortalorInstaller-x64.msi" : "NortalorInstaller-x86.msi";
    protected string MSI_FINAL_RESOURCE_NAME = "NortalorInstaller.msi";

    /// <summary>
    /// These three members cast the application's main window to MainWindow, so any other window
    /// type throws InvalidCastException.
    /// </summary>
    public MainWindow CurrentWindow => (MainWindow)Application.Current.MainWindow;
    public Page CurrentPage { get => ((MainWindow)Application.Current.MainWindow).CurrentPage; set => ((MainWindow)Application.Current.MainWindow).CurrentPage = value; }
    public Frame Navigation => ((MainWindow)Application.Current.MainWindow).Navigation;
    public virtual void OnPageClosed() {
      // we do nothing
    }
    public MyObservableCollection<OneLocalizedStrings> STRINGS {
      get => LocalizedStrings.Instance.STRINGS;
    }
    private bool isBusy = false;

    public bool IsBusy {
      get => isBusy;
      set => SetProperty(ref isBusy, value);
    }

    /// <summary>
    /// Read from LocalizedStrings once, when the view model is created; a later language change
    /// does not by itself update this field.
    /// </summary>
    private string busyText = LocalizedStrings.Instance["LOADING"];

    public string BusyText {
      get => busyText;
      set => SetProperty(ref busyText, value);
    }

    private string title = string.Empty;

    public string Title {
      get => title;
      set => SetProperty(ref title, value);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Returns false and raises nothing when the default equality comparer finds the values equal.
    /// Otherwise it stores the value, runs onChanged, then raises PropertyChanged, so both see the
    /// new value.
    /// </summary>
    protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null) {
      if (EqualityComparer<T>.Default.Equals(backingStore, value)) {
        return false;
      }

      backingStore = value;
      onChanged?.Invoke();
      OnPropertyChanged(propertyName);
      return true;
    }

    public string HappinyAppKey {
      get {
        return null;
      }
    }
    public string HappinyLinkKey {
      get {
        string vRet = null;
        // Takes the first run of five or more digits in the running exe's file name, e.g.
        // Setup_1234567.exe gives 1234567. The result is null when there is no such run; a run of
        // only four digits does not match.
        Match vMatch = Regex.Match(new FileInfo(Process.GetCurrentProcess().MainModule.FileName).Name, @"(\d{5,})");
        if (vMatch.Success) {
          vRet = vMatch.Groups[1].Value;
        }
        return vRet;
      }
    }

    private static string GetBrowserFullPath(string pName) {
      string vRet = null;
      Dictionary<string, string> vDicoBrowsers = new Dictionary<string, string>();
      using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet")) {
        foreach (string vName in key?.GetSubKeyNames()) {
          using (RegistryKey subkey = key.OpenSubKey(vName + @"\shell\open\command")) {
            if (subkey != null) {
              string vPath = (subkey.GetValue(null) as string);
              vPath = vPath.Trim(new char[] { '"' });
              vDicoBrowsers[vName] = vPath;
            }
          }
        }
      }

      string sKey = vDicoBrowsers.Keys.FirstOrDefault(a => a.IndexOf(pName, StringComparison.InvariantCultureIgnoreCase) != -1);
      if (sKey != null) {
        vRet = vDicoBrowsers[sKey];
      }
      return vRet;
    }

    /// <summary>
    /// After opening the URL, reactivates the installer window five times, 100 ms apart, over
    /// roughly half a second.
    /// </summary>
    public async Task LaunchUrl2ndPlan(string pUrl) {
      await LaunchUrl(pUrl);
      for (int vI = 0; vI < 5; vI++) {
        CurrentWindow.Activate();
        await Task.Delay(100);
      }
    }

    public async Task LaunchUrl(string pUrl) {
      string sBrowserFullPath = null;

      if (!string.IsNullOrWhiteSpace(sBrowserFullPath)) {
        Process.Start(sBrowserFullPath, pUrl);
      } else {
        Process.Start(pUrl);
      }
    }

    /// <summary>
    /// Case-insensitive substring test over the whole command line, exe path included, so
    /// /MAINTENANCE or any text containing uninstall switches it on.
    /// </summary>
    public bool IsForceMaintenance => Environment.CommandLine.IndexOf("/maintenance", StringComparison.CurrentCultureIgnoreCase) >= 0
        || Environment.CommandLine.IndexOf("uninstall", StringComparison.CurrentCultureIgnoreCase) >= 0;

    public virtual void Dispose() {
    }

    /// <summary>
    /// Returns the calling member's name, filled in through CallerMemberName when no argument is
    /// passed.
    /// </summary>
    public static string GetCaller([CallerMemberName] string memberName = "") {
      return memberName;
    }

    /// <summary>
    /// Get product uguid install in system
    /// </summary>
    public string GetMSIProductCode() {
      string vRet = null;
      int vI = 0;
      StringBuilder vBuffer = new StringBuilder(100);
      // Enumerates by index until the call returns anything but ERROR_SUCCESS, such as
      // ERROR_NO_MORE_ITEMS at the end. 100 chars hold a 38-char product code. Returns the first
      // product named nortalor in any case, or null.
      while (MSIInterop.MsiEnumProducts(vI, vBuffer) == ERROR_SUCCESS) {
        string sGuid = vBuffer.ToString();
        string sName = GetMSIProperty(sGuid, MsiPropertyName.ProductName);
        if (sName?.ToLower() == "nortalor") {
          vRet = sGuid;
          break;
        }
        vI++;
      }
      return vRet;
    }

    /// <summary>
    /// Get MSI property
    /// </summary>
    public string GetMSIProperty(string pGuidProductCode, MsiPropertyName pPropertyName) {
      // Two-call pattern: the first call passes no buffer and a zero size to learn the value's
      // length in characters without the terminating null, hence the extra character allocated.
      // The second call reads into that buffer. Any non-success code, such as for an unknown
      // product or property, yields null.
      string vRet = null;
      int vCap = 0;
      MSIInterop.MsiErrorCodes vRetCode = MSIInterop.MsiGetProductInfo(pGuidProductCode, pPropertyName.ToString(), null, ref vCap);
      if (vRetCode == MSIInterop.MsiErrorCodes.ERROR_SUCCESS) {
        StringBuilder vBuffer = new StringBuilder(vCap + 1);
        // The capacity may be larger than requested, so the size passed is the buffer's real
        // capacity.
        vCap = vBuffer.Capacity;
        vRetCode = MSIInterop.MsiGetProductInfo(pGuidProductCode, pPropertyName.ToString(), vBuffer, ref vCap);
        if (vRetCode == MSIInterop.MsiErrorCodes.ERROR_SUCCESS) {
          vRet = vBuffer.ToString();
        }
      }
      return vRet;
    }

    /// <summary>
    /// Get the current installed MSI
    /// </summary>
    public bool GetInstalledMSIProduct(out IntPtr hMsiProduct, out string sMSIfileName) {
      // Outputs are reset first so the early false returns leave a zero handle and a null name;
      // when only the package open fails, sMSIfileName still holds the LocalPackage path.
      hMsiProduct = IntPtr.Zero;
      sMSIfileName = null;
      StringBuilder vBuffer = new StringBuilder(4096);
      int vCap = vBuffer.Capacity;
      string sGuid = GetMSIProductCode();
      if (string.IsNullOrEmpty(sGuid)) {
        return false;
      }
      // LocalPackage is the path of the package copy Windows Installer keeps for the installed
      // product, which is what gets opened below.
      sMSIfileName = GetMSIProperty(sGuid, MsiPropertyName.LocalPackage);
      if (sMSIfileName == null) {
        return false;
      }

      MSIInterop.MsiErrorCodes uiStatus = MSIInterop.MsiOpenPackageEx(sMSIfileName, MsiOpenPackageFlags.None, out hMsiProduct);
      if (uiStatus == MSIInterop.MsiErrorCodes.ERROR_SUCCESS) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Extract an embedded resource file
    /// </summary>
    public bool ExtractEmbeddedResourceInFile(string pRessourceName, string pPathDestination) {
      // Returns true whenever it returns: any failure, including a missing resource stream, is
      // logged and rethrown rather than turned into false.
      bool bRet = false;
      try {
        using (Stream vInStream = ResourcesUtils.GetResourceStream(ResourcesUtils.ResourcesAssembly.Entry, pRessourceName)) {
          // FileMode.Create overwrites an existing destination file, and FileShare.None keeps
          // other handles off it until the copy is flushed and closed.
          using (FileStream fsBinaryWriter = System.IO.File.Open(pPathDestination, FileMode.Create, FileAccess.ReadWrite, FileShare.None)) {
            vInStream.CopyTo(fsBinaryWriter);
            fsBinaryWriter.Flush();
            bRet = true;
          }
        }
      } catch (Exception ex) {
        MyDebug.WriteLine($"EX-InstallMSI {ex}");
        throw;
      }
      return bRet;
    }
  }
}
