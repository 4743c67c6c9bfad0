/*
 * Checks whether documents were sent as secure-message attachments by searching each account's
 * server for their hash. Files come from a drop or a file dialog and are hashed locally with
 * SHA-256. In advanced mode a typed hex hash is used instead. The view model moves through form,
 * progress and report views as the work goes on. At the end, each item is marked valid or not, and
 * found items get a preview command.
 */
using System.Linq;
using NLog;
using System.IO;
using System.Web;
using System.Threading;
using SecMsg.ClientLib;
using System.Threading.Tasks;
using Microsoft.Win32;
using SecMsg.Common.ErrorCodes;
using galvadex.client.OL.OutlookToolbar.Wpf;
using SecMsg.ClientLib.Extensions;
using torvelia.Client.ToolbarUi.Extensions;
using System.Collections.Generic;
using System.Security.Cryptography;
using galvadex.Client.COMAddin.OL.Implementation.ESignature;
using torvelia.Client.ToolbarUi.ViewModels;
using torvelia.Client.ToolbarUi;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using SecureMessaging.Messaging.API.ServiceModel.Services;
using System.Windows;

#region Usings

#endregion

namespace galvadex.Client.COMAddin.OL.Implementation.Audit
{
  public class OpenAndAuditDocCommand : AsyncCommand
  {

    #region Private Fields

    private static Logger logger = LogManager.GetCurrentClassLogger();
    private AuditDocumentViewModel vm;
    private SecureAccountBinding binding;
    private bool isAdvancedMode;


    #endregion

    #region Public Constructors

    public OpenAndAuditDocCommand(AuditDocumentViewModel vm, SecureAccountBinding binding = null, bool isAdvancedMode = false)
    {
      this.vm = vm;
      this.binding = binding;
      this.isAdvancedMode = isAdvancedMode;
    }

    #endregion

    #region Public Methods

    public override async Task OnExecuteAsync(object arg)
    {
      // Cleared first so a rerun never shows items from an earlier audit.
      vm.Items.Clear();

      if (isAdvancedMode == false)
      {
        // A string argument is read as the path of a dropped file. Any other argument opens the
        // file dialog.
        var dragFile = arg as string;

        if (dragFile != null)
        {
          await AddinModule.CurrentInstance.Runner.RunInUIThreadAsync(() =>
          {
            vm.Items.Add(new AuditDocumentItemViewModel { LocalPath = dragFile });
            vm.FormVisibility = System.Windows.Visibility.Collapsed;
            vm.ProgressVisibility = System.Windows.Visibility.Visible;
            vm.ReportVisibility = System.Windows.Visibility.Collapsed;
            vm.AdvancedFormVisibility = System.Windows.Visibility.Collapsed;
          });
        }
        else
        {
          await AddinModule.CurrentInstance.Runner.RunInUIThreadAsync(() =>
          {
            var ofd = new OpenFileDialog();
            ofd.Multiselect = true;
            ofd.CheckFileExists = true;
            ofd.CheckPathExists = true;
            if (ofd.ShowDialog(AddinModule.CurrentInstance.NativeWindowHandle) != true)
            {
              // This only leaves the lambda. A cancelled dialog leaves `Items` empty, which the
              // count check below catches.
              return;
            }
            foreach (var file in ofd.FileNames)
            {
              vm.Items.Add(new AuditDocumentItemViewModel { LocalPath = file });
            }
            vm.FormVisibility = System.Windows.Visibility.Collapsed;
            vm.ProgressVisibility = System.Windows.Visibility.Visible;
            vm.ReportVisibility = System.Windows.Visibility.Collapsed;
            vm.AdvancedFormVisibility = System.Windows.Visibility.Collapsed;
          });

          if (vm.Items.Count == 0)
          {
            return;
          }
        }

        // Hashing reads each file in full on the calling thread, not inside the UI runner.
        foreach(var i in vm.Items)
        {
          var fname = i.LocalPath;
          using (SHA256Managed crypt = new SHA256Managed())
          using (Stream stream = File.Open(fname, FileMode.Open, FileAccess.Read))
          {
            //We need CryptoStream.Read() to read the entire underlying stream
            using (Stream input = new CryptoStream(stream, crypt, CryptoStreamMode.Read))
            {
              while (input.ReadByte() != -1) { }
              // Produces lowercase hex with no separators. For example, bytes 0xAB, 0x01 become
              // "ab01".
              i.HashCode = System.BitConverter.ToString(crypt.Hash).ToLower().Replace("-", "");
            }
          }
        }
      }
      else
      {
        // Advanced mode has a single item carrying the typed hash and no local path.
        vm.Items.Add(new AuditDocumentItemViewModel { HashCode = vm.HashCode });
      }

      var bindings = new List<SecureAccountBinding>();
      if (binding != null)
      {
        bindings.Add(binding);
      }
      else
      {
        // With no given binding, every activated account is searched.
        bindings.AddRange(SecureAccountBinding.Activated);
      }

      // Builds one client per binding, with all session requests awaited together.
      var clients = await Task.WhenAll(
        (from b in bindings
         let session = AddinModule.CurrentInstance.Sessions.GetSessionFromBinding(() => b)
         select session.GetClient(true, false)).ToArray());

      foreach (var c in clients)
      {
        AccountAuthentication.SetupAutoAuthenticationOnly(
          c,
          CancellationToken.None);
      }

      var algos = new List<string>();
      if (isAdvancedMode == false)
      {
        algos.Add("SHA2_256");
      }
      else
      {
        // The decoded byte length picks the hash family. 32 bytes (64 hex characters) tries both
        // 256-bit algorithms, and 64 bytes tries both 512-bit ones.
        var bytes = vm.HashCode.HexToBytes().ToArray();

        if (bytes.Length == 32) //SHA2_256 or SHA3_256
        {
          algos.Add("SHA2_256");
          algos.Add("SHA3_256");
        }
        else if (bytes.Length == 64) //SHA2_512 or SHA3_512
        {

          algos.Add("SHA2_512");
          algos.Add("SHA3_512");
        }
        else
        {
          logger.Info("Not long enough.");
          // Any other length ends the command before the report view is shown.
          return;
        }
      }
      // For each item, the search tries each client and each algorithm in turn. The first hit
      // stops both loops, and a failed request is logged and skipped.
      foreach (var item in vm.Items)
      {
        var found = false;
        foreach (var c in clients)
        {
          foreach(var a in algos)
          { 
          try
          {
            var x = await c.ExecuteTaskAsync(new SecureMessaging.Messaging.API.ServiceModel.Services.SearchAttachments()
            {
              Page = 1,
              PageSize = 25,
              Filter = new SecureMessaging.Messaging.API.ServiceModel.Entities.SearchAttachmentFilter()
              {
                HashAlgorithm = a,
                HashValue = item.HashCode
              },
              Sort = new SecureMessaging.Messaging.API.ServiceModel.Entities.SearchAttachmentSort()
              {
                Type = "sentOn",
                Direction = "desc"
              }
            });
            
            if (x.Response.Results.Any() == false)
            {
                continue;
            }
            // Sorted by `sentOn` descending, so the first result is the most recently sent match.
            // The rest of the page is ignored.
            var att = x.Response.Results.First();
            item.Attachment = att;
            item.Binding = c.Account;
            found = true;
            break;
          }
          catch (System.Exception ex)
          {
            logger.Error(ex);
          }
          }

          if(found == true)
          {
            break;
          }  
        }
      }

      await AddinModule.CurrentInstance.Runner.Run(() =>
      {
        foreach(var item in vm.Items)
        {
            // Valid means some account held an attachment with this hash.
            item.IsValid = item.Attachment != null;
            // Resets the view to the plain form and clears the typed hash for a new audit.
            item.AuditAnotherDocumentCommand = new SimpleCommand(() =>
            {
              vm.FormVisibility = System.Windows.Visibility.Visible;
              vm.AdvancedFormVisibility = System.Windows.Visibility.Collapsed;
              vm.ProgressVisibility = System.Windows.Visibility.Collapsed;
              vm.ReportVisibility = System.Windows.Visibility.Collapsed;
              vm.HashCode = "";

            });
            if(item.IsValid == true)
            {
              // Preview opens the matched attachment through the account it was found on.
              // `FullPath` is null in advanced mode.
              item.ViewDocumentCommand = new ShowPreviewCommand((SecureAccountBinding)item.Binding, new ESignatureAttachmentViewModel
              {
                ServiceUrl = item.Binding?.ServiceSettings?.WebAppLink,
                AttachmentGuid = item.Attachment.Guid,
                FullPath = item.LocalPath,
                IsSigned = false
              });
            }
        }

        // Item state is settled before the report view is made visible.
        vm.FormVisibility = System.Windows.Visibility.Collapsed;
        vm.AdvancedFormVisibility = System.Windows.Visibility.Collapsed;
        vm.ProgressVisibility = System.Windows.Visibility.Collapsed;
        vm.ReportVisibility = System.Windows.Visibility.Visible;
      });
    }

    #endregion
  }
}
