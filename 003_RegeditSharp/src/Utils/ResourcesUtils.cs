using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace RegeditSharp.Utils;
/// <summary>
/// Utility class to switch the language of the application like:
/// ResourcesUtils.CurrentUICulture = CultureInfo.CreateSpecificCulture("uk");
/// </summary>
internal class ResourcesUtils {
    /// <summary>
    /// Holds a culture assigned by callers; nothing in this class reads or sets it.
    /// </summary>
    public static CultureInfo DefaultCurrentUICulture { get; set; }

    /// <summary>
    /// Utility method to switch the language of the application
    /// </summary>
    public static CultureInfo CurrentUICulture {
        get {
            return CultureInfo.CurrentUICulture;
        }
        set {
            // English maps to the invariant culture so the neutral default resources are used
            // instead of an "en" satellite lookup.
            var newCulture = value.TwoLetterISOLanguageName == "en" ? CultureInfo.InvariantCulture : value;
            CultureInfo.CurrentUICulture = newCulture;
            _CurrentUICulture = newCulture;
        }
    }

    private static CultureInfo _CurrentUICulture;

    /// <summary>
    /// Method to get the available resources and their languages
    /// </summary>
    /// <returns>The CultureInfo objects for each available language of the Program</returns>
    public static IEnumerable<CultureInfo> GetAvailableCultures<T>() {
        List<CultureInfo> result = new List<CultureInfo>();
        // Fixed list of offered languages; each must match an existing resource culture, and
        // English stands for the invariant default resources.
        var languages = new string[] { "en", "fr" };

        return languages.Select(lang => new CultureInfo(lang));
    }

    /// <summary>
    /// The assembly whose embedded resources GetResourceStream reads.
    /// </summary>
    public enum ResourcesAssembly { Entry }

    /// <summary>
    /// The embedded resource whose name ends with resourceName (a file name such as
    /// "setup.msi"), or null when the assembly holds none.
    /// </summary>
    public static Stream GetResourceStream(ResourcesAssembly pAssembly, string resourceName) {
        Assembly source = Assembly.GetEntryAssembly();
        string name = source.GetManifestResourceNames().FirstOrDefault(a => a.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));
        return name is null ? null : source.GetManifestResourceStream(name);
    }
}
