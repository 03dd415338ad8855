/*
 * Finds the newest enabled update entry listed by a configured server and opens a download stream
 * for its file. Every request gets the running assembly's version appended as a "v" query
 * parameter. IsCurrentAppInstanceIsMSI chooses between installer names and plain file names, both
 * when filtering entries and when picking the file to download, so the entry from
 * GetLastVersionAvailableAsync fits GetUpdateStreamAsync. Any exception is swallowed: the lookup
 * then yields null and the download yields (null, -1). CleanOldExe removes a leftover ".old" copy
 * beside the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using RegeditSharp.Utils;

namespace RegeditSharp.Services;

public class AutoUpdateService
{
    private static string URL_BASE => Properties.Settings.Default.UpdateBaseUrl;
    /// <summary>
    /// No slash is inserted before "version.php", so the configured base URL needs its trailing
    /// one.
    /// </summary>
    private static string URL_DEF => $"{URL_BASE}version.php";
        
    public static Version CurrentVersion => typeof(AutoUpdateService).Assembly.GetName().Version;

    private static string AddVersionToUrl(string pUrl)
    {
        pUrl = pUrl + (pUrl.Contains("?") ? "&" : "?") + "v=" + WebUtility.UrlEncode(CurrentVersion.ToString());
        return pUrl;
    }

    public static async Task<OneAutoUpdate> GetLastVersionAvailableAsync()
    {
        OneAutoUpdate vRet = null;
        try
        {
            using (HttpClientHandler vHttpClientHandler = new ())
            {
                vHttpClientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                using (HttpClient vHttpClient = new HttpClient(vHttpClientHandler))
                {
                    List<OneAutoUpdate> vResp = await vHttpClient.GetFromJsonAsync<List<OneAutoUpdate>>(AddVersionToUrl(URL_DEF));
                    // Versions are compared as Version objects, so "1.10.0" ranks above "1.9.0",
                    // unlike a string sort. A version string that Version cannot parse throws
                    // here, and the catch then returns null. The MSI check runs again for each
                    // entry.
                    vRet = vResp?.Where(a=> a.Enabled)?.Where(a => IsCurrentAppInstanceIsMSI ? !string.IsNullOrEmpty(a.Installer) : !string.IsNullOrEmpty(a.FileName))?.OrderByDescending(a => new Version(a.Version))?.FirstOrDefault();
                }
            }
        }
        catch (Exception) { }
        return vRet;
    }

    public static void CleanOldExe()
    {
        try
        {
            // For example, "App.dll" becomes "App.dll.old".
            string vOldFileName = typeof(AutoUpdateService).Assembly.Location + ".old";
            if (System.IO.File.Exists(vOldFileName)) System.IO.File.Delete(vOldFileName);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// True only when an MSI product is found for the fixed code, its publisher matches a fixed
    /// name (trimmed, case-insensitive) and its target directory is the folder of the running
    /// executable. Each access queries MSI again, because nothing is cached.
    /// </summary>
    public static Boolean IsCurrentAppInstanceIsMSI
    {
        get
        {
            const string vCodeApp = "nortalor";
            string vMSIProduct = MSIUtils.GetMSIProductCode(vCodeApp);
            if (string.IsNullOrEmpty(vMSIProduct)) return false;

            string vPublisher = MSIUtils.GetMSIProperty(vMSIProduct, MSIUtils.MsiPropertyName.Publisher);
            if (vPublisher is null || vPublisher.Trim()?.Equals("Lantadex", StringComparison.OrdinalIgnoreCase) != true) return false;

            string vTargetPath = MSIUtils.GetMSITargetPath(vMSIProduct);
            if (string.IsNullOrEmpty(vTargetPath)) return false;
            // Leading and trailing separators are trimmed, so "C:\App\" and "C:\App" resolve to
            // the same full path.
            string vFullPathFromMSI = new System.IO.DirectoryInfo(vTargetPath.Trim(System.IO.Path.DirectorySeparatorChar)).FullName;
            string vFullPathInstalled = new System.IO.FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName).Directory.FullName;
            if (vFullPathFromMSI?.Equals(vFullPathInstalled, StringComparison.CurrentCultureIgnoreCase) == true) return true;

            return false;
        }
    }

    public static async Task<Tuple<System.IO.Stream, Int64>> GetUpdateStreamAsync(OneAutoUpdate pOneAutoUpdate)
    {
        System.IO.Stream vRet = null; Int64 lRet = -1;
        try
        {
            using (HttpClientHandler vHttpClientHandler = new ())
            {
                vHttpClientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                vHttpClientHandler.Proxy = WebRequest.GetSystemWebProxy();
                using (HttpClient vHttpClient = new HttpClient(vHttpClientHandler))
                {
                    string lUpdateFile = IsCurrentAppInstanceIsMSI ? pOneAutoUpdate.Installer : pOneAutoUpdate.FileName;
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                    // read from the network through the returned stream and is not buffered first.
                    HttpResponseMessage resp = await vHttpClient.GetAsync(AddVersionToUrl(URL_BASE + "download.php?file=" + WebUtility.UrlEncode(lUpdateFile)), HttpCompletionOption.ResponseHeadersRead);
                    // An error status carries an error page, not the update: no stream is handed back.
                    resp.EnsureSuccessStatusCode();
                    vRet = await resp.Content.ReadAsStreamAsync();
                    // -1 means the server sent no Content-Length, so the size is unknown.
                    lRet = resp?.Content?.Headers?.ContentLength ?? -1;
                }
            }
        }
        catch (Exception) { }
        return Tuple.Create(vRet, lRet);
    }
}
public class OneAutoUpdate
{
    [JsonPropertyName("version")]
    public string Version { set; get; }
    [JsonPropertyName("enabled")]
    public Boolean Enabled { set; get; }
    [JsonPropertyName("filename_x64")]
    public string FileNameX64 { set; get; }
    [JsonPropertyName("filename_x86")]
    public string FileNameX86 { set; get; }
    [JsonPropertyName("installer_x64")]
    public string InstallerX64 { set; get; }
    [JsonPropertyName("installer_x86")]
    public string InstallerX86 { set; get; }
    [JsonIgnore]
    public string FileName
    {
        get
        {
            // Any architecture other than x86 falls back to the x64 file name, and Installer below
            // does the same.
            switch (SystemUtils.Processor)
            {
                case SystemUtils.Architecture.x64: return FileNameX64;
                case SystemUtils.Architecture.x86: return FileNameX86;
                default: return FileNameX64;
            }
        }
    }

    [JsonIgnore]
    public string Installer
    {
        get
        {
            switch (SystemUtils.Processor)
            {
                case SystemUtils.Architecture.x64: return InstallerX64;
                case SystemUtils.Architecture.x86: return InstallerX86;
                default: return InstallerX64;
            }
        }
    }
}
