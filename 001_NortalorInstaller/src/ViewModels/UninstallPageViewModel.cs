/*
 * View model of the uninstall survey page: it builds four localized choices from numbered string
 * keys. It offers a back command and an uninstall command that moves on to the ProgressPage with
 * the same install. It also carries a small hand-written JSON serializer, used by a POST helper
 * that reports whether the server answered true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media.Animation;
using Nortalor.Installer.Controls;
using Nortalor.Installer.Models;
using Nortalor.Installer.Strings;
using Nortalor.Installer.Utils;
using Nortalor.Installer.Views;
using RegeditSharp.Utils;
using Standard;

namespace Nortalor.Installer.ViewModels {
  internal class UninstallPageViewModel : BaseViewModel {
    public MSIInstall Install { get; set; }
    public Command UninstallCommand { get; set; }
    public Command GoBackCommand { get; set; }

    public List<Shared.Models.UninstallChoice> ListChoice { get; set; }

    private string email;
    public string Email {
      get => email;
      set => SetProperty(ref email, value);
    }

    private string message;
    public string Message {
      get => message;
      set => SetProperty(ref message, value);
    }

    public UninstallPageViewModel(MSIInstall pInstall) {
      this.Install = pInstall;
      this.ListChoice = new List<Shared.Models.UninstallChoice>();

      // Choice n reads the ANSWER, QUESTION and PLACEHOLDER keys ending in the same number, e.g.
      // UNINSTALLFORM_QUESTION_1 for the first.
      for (int vI=1;vI<=4;vI++) {
        this.ListChoice.Add(new Shared.Models.UninstallChoice {
          Answer = LocalizedStrings.Instance[$"UNINSTALLFORM_ANSWER_{vI}"],
          Question = LocalizedStrings.Instance[$"UNINSTALLFORM_QUESTION_{vI}"],
          Placeholder = LocalizedStrings.Instance[$"UNINSTALLFORM_PLACEHOLDER_{vI}"]

        });
      }
      this.GoBackCommand = new Command(async (a) => {
        // Ignored while busy or when there is no previous page.
        if (!this.IsBusy && Navigation.CanGoBack) {
          Navigation.GoBack();
          Navigation.RemoveBackEntry();
        }
      });

      this.UninstallCommand = new Command(async (a) => {
        var vItem = a as Shared.Models.UninstallChoice;
        if (vItem!=null) {
          Dictionary<string, object> vDico = new Dictionary<string, object>();
          vDico.Add("reason", vItem.Answer);
          vDico.Add("email", this.Email);
          vDico.Add("message", System.Net.WebUtility.HtmlEncode(this.Message));
        }
        // Navigation happens whether or not an UninstallChoice was passed as the command
        // parameter.
        CurrentPage = new ProgressPage(Install);
      });
    }

    /// <summary>
    /// Keys are written unescaped and in dictionary order; numbers are written bare, other values as
    /// escaped strings, and a null value becomes JSON null.
    /// </summary>
    private static string SerializeObject(Dictionary<string, object> pObject) {
      StringBuilder vBuilder = new StringBuilder();
      vBuilder.Append("{");
      // Backslashes are escaped before quotes so the backslashes added for quotes are not doubled;
      // e.g. n set to 5 and s set to say "hi" give {"n": 5,"s": "say \"hi\""}. A bool is not in
      // the numeric list, so it is written as the string "True" or "False".
      vBuilder.Append(string.Join(",", pObject.Select(a => a.Value != null ? new TypeCode[] {
        TypeCode.Byte,
        TypeCode.SByte,
        TypeCode.UInt16,
        TypeCode.UInt32,
        TypeCode.UInt64,
        TypeCode.Int16,
        TypeCode.Int32,
        TypeCode.Int64,
        TypeCode.Decimal,
        TypeCode.Double,
        TypeCode.Single,
        }.Contains(Type.GetTypeCode(a.Value.GetType())) ? $@"""{a.Key}"": {a.Value}" : $@"""{a.Key}"": ""{a.Value.ToString().Replace(@"\", @"\\").Replace(@"""", @"\""").Replace("\r\n", "\\n").Replace("\r", "\\n")}""" : $@"""{a.Key}"": null")).TrimEnd(','));
      vBuilder.Append("}");
      return vBuilder.ToString();
    }

    public static async Task<bool> PostRequestAsync(string pUrl, Dictionary<string, object> pDico) {
      bool vRet = false;
      try {
        var postDataString = SerializeObject(pDico);

        var request = (HttpWebRequest)WebRequest.Create(pUrl);
        // A null Proxy sends the request directly, with no proxy rather than the system default.
        request.Proxy = null;

        request.Method = "POST";
        // The length is the UTF-8 byte count, matching the StreamWriter below, which by default
        // writes UTF-8 without a byte-order mark.
        request.ContentLength = Encoding.UTF8.GetByteCount(postDataString);
        request.ContentType = "application/json";

        var stream = await request.GetRequestStreamAsync();

        // Disposing the writer closes the request stream, which has to happen before the response
        // is requested.
        using (var writer = new StreamWriter(stream)) {
          await writer.WriteAsync(postDataString);
        }

        using (var response = (HttpWebResponse)await request.GetResponseAsync()) {
          // Succeeds only on 200 or 204 with a body equal to true in any letter case. Error
          // statuses make GetResponseAsync throw WebException, which, like any other exception,
          // gives false.
          if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent) {
            using (var Reader = new StreamReader(response.GetResponseStream())) {
              string sResult = Reader.ReadToEnd();
              if (sResult?.ToLower() == "true") {
                vRet = true;
              }
            }
          }
        }
      } catch (WebException) {
        // No internet connectivity!
      } catch (Exception) {
        // Other error occurred.
      }
      return vRet;
    }

    public override void Dispose() {
      base.Dispose();
    }
  }
}
