using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using RegeditSharp.Global;

namespace Nortalor.Installer.Strings
{
  /// <summary>
  /// The setup's texts in the user's language (Texts.resx and its translations), by key; the pages
  /// bind them through STRINGS[KEY].Value.
  /// </summary>
  public class LocalizedStrings {
    private static readonly ResourceManager s_Resources = new ResourceManager("Nortalor.Installer.Strings.Texts", typeof(LocalizedStrings).Assembly);

    public static LocalizedStrings Instance { get; } = new LocalizedStrings();

    public MyObservableCollection<OneLocalizedStrings> STRINGS { get; } = new MyObservableCollection<OneLocalizedStrings>();

    private LocalizedStrings() {
      foreach (var entry in s_Resources.GetResourceSet(CultureInfo.InvariantCulture, true, true).Cast<System.Collections.DictionaryEntry>()) {
        STRINGS.Add(new OneLocalizedStrings { Key = (string)entry.Key, Value = s_Resources.GetString((string)entry.Key) });
      }
    }

    /// <summary>
    /// The text of the key; the key itself when no text has it.
    /// </summary>
    public string this[string key] => STRINGS[key]?.Value ?? key;
  }

  public class OneLocalizedStrings : INotifyPropertyChanged {
    private string value;

    public string Key { get; set; }

    public string Value {
      get => value;
      set {
        this.value = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
