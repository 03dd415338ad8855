using System.Collections.ObjectModel;
using System.Linq;
using Nortalor.Installer.Strings;

namespace RegeditSharp.Global
{
  /// <summary>
  /// The texts, which XAML reaches by key as well as by position.
  /// </summary>
  public class MyObservableCollection<T> : ObservableCollection<T> where T : OneLocalizedStrings {
    public T this[string key] => this.FirstOrDefault(a => a.Key == key);
  }
}
