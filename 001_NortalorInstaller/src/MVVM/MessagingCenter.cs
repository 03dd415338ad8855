/*
 * Routes messages through one static subscription list: Subscribe adds an entry, Unsubscribe drops
 * matching entries, and Send runs each matching callback synchronously on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nortalor.Installer.MVVM
{
  /// <summary>
  /// Hands a message from its sender to the subscribers of that message and sender type.
  /// </summary>
  public static class MessagingCenter {
    /// <summary>
    /// Subscriptions stay here until Unsubscribe removes them, so the list keeps every subscriber
    /// referenced until then.
    /// </summary>
    private static readonly List<(object Subscriber, string Message, Type Sender, Delegate Callback)> s_Subscriptions = new List<(object, string, Type, Delegate)>();

    public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback) where TSender : class {
      s_Subscriptions.Add((subscriber, message, typeof(TSender), callback));
    }

    public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class {
      s_Subscriptions.RemoveAll(a => a.Subscriber == subscriber && a.Message == message && a.Sender == typeof(TSender));
    }

    public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class {
      // Matches on the sender's runtime type, so subclasses also reach subscribers. The matches
      // are copied first, so a callback may subscribe or unsubscribe while sending.
      foreach (var subscription in s_Subscriptions.Where(a => a.Message == message && a.Sender.IsInstanceOfType(sender)).ToList()) {
        (subscription.Callback as Action<TSender, TArgs>)?.Invoke(sender, args);
      }
    }
  }
}
