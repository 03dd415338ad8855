/*
 * Exposes the setup's own assembly version as a static property.
 */
using System;
using System.Windows;

namespace Nortalor.Installer
{
  public partial class App : Application {
    public static Version AppVersion => typeof(App).Assembly.GetName().Version;
  }
}
