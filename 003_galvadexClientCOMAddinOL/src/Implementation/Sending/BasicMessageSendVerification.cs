/*
 * Checks, before an Outlook message is sent, whether recipients outside the sender's domain can
 * receive encrypted mail, showing progress in a modal dialog and returning a send decision.
 * VerifyRecipients resolves the recipients and the sender, and returns at once when all share the
 * sender's domain. Otherwise it runs one DNS lookup pass over the distinct recipient domains, then
 * a directory-service encryption check for each domain that resolved, on background tasks. Each
 * task writes its outcome to the view model through the add-in's Runner, and a continuation after
 * all tasks decides pass or fail. The local result is set both by that continuation and by the
 * dialog buttons, and is read after ShowDialog returns.
 */
using torvelia.Client.ToolbarUi;
using torvelia.Client.ToolbarUi.Dialogs;
using torvelia.Client.ToolbarUi.Dialogs.Pages;
using torvelia.Client.ToolbarUi.Dialogs.WPF;
using torvelia.Client.ToolbarUi.Extensions;
using torvelia.Client.ToolbarUi.Resources;
using torvelia.Client.ToolbarUi.ViewModels;
using galvadex.Client.COMAddin.OL.Implementation.Accounts;
using galvadex.Client.COMAddin.OL.Implementation.Activations;
using galvadex.Client.COMAddin.OL.Implementation.AddressResolution;
using galvadex.Client.COMAddin.OL.Implementation.Async;
using galvadex.Client.COMAddin.OL.Implementation.Extensions;
using galvadex.client.OL.OutlookToolbar.Wpf;
using Microsoft.Office.Interop.Outlook;
using NLog;
using SecureMessaging.API.ServiceModel;
using SecMsg.ClientLib;
using SecMsg.Common.ErrorCodes;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace galvadex.Client.COMAddin.OL.Implementation.Sending
{
  public static class BasicMessageSendVerification
  {
    /// <summary>
    /// Matches from the remainder of the opening body tag up to a closing body tag; Singleline lets
    /// '.' cross line breaks, and the greedy '.*' runs to the last closing tag.
    /// </summary>
    static Regex rgxHeaderFooter = new Regex("<body(?<body_attributes>[^>]*>)(?<body_content>.*)<\\/body>", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Singleline);
    static NLog.Logger logger = LogManager.GetCurrentClassLogger();

    internal static BasicRecipientTestResult VerifyRecipients(Microsoft.Office.Interop.Outlook._MailItem mailItem)
    {
      BasicRecipientTestResult result = BasicRecipientTestResult.AllPassed;
      bool closedByUser = false;
      BasicMessageSendingPage page = null;
      BasicMessageSendViewModel vm = null;
      // Cancelled after 30 seconds or when the user closes the dialog.
      var tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));
      var cancelToken = tokenSource.Token;
      var progressForm = new PageDialog(null);
      progressForm.Width = 600;
      progressForm.Height = 800;
      // closeCmd closes progressForm through its CloseRequested handler; it is both part of the
      // user close command and invoked by Automate after a pass.
      var closeCmd = new CloseCommand(true);
      closeCmd.CloseRequested += BasicCommand.CreateCloseHandler(progressForm);
      try
      {
        page = new BasicMessageSendingPage();
        vm = new BasicMessageSendViewModel();
        var binding = SecureAccountBinding.Default;

        var logoImage = binding?.Branding[PortalBrandingSize.Icon64]?.Image; if (logoImage != null) vm.Icon = logoImage.ToImageSource();

        // With "Mandatory", hiding send-anyway leaves only secure send or closing.
        if (binding?.ServiceSettings?.DefaultSecureSettings?.DefaultSecure == "Mandatory")
        {
          // they don't want you sending unsecure messages
          vm.SendAnywaysVisibility = Visibility.Hidden;
        }
        // Closing sets closedByUser so the pass path will not add the header or close again, and
        // turns a still-AllPassed result into DoNotSend; a result already set by a button is kept.
        vm.CloseCommand = new CompositeCommand
            {
              new SimpleCommand(() =>
              {
                closedByUser = true;
                if (result == BasicRecipientTestResult.AllPassed)
                  result = BasicRecipientTestResult.DoNotSend;
                tokenSource.Cancel();
              }),
              closeCmd,
            };
        vm.ConfirmSendSecureCommand = new ActionCommand(() =>
        {
          var svm = AddinModule.CurrentInstance.GetActiveViewModel();
          if (svm == null) // shouldn't happen, but safety
            return;
          // AlreadySent sets IgnoreNextSend and the AlreadySent result but leaves the dialog open.
          if (svm.ErrorCode == ToolbarErrorCodes.AlreadySent)
          {
            logger.Info("User clicked Send Secure on a notification message in the Outbox for an already sent secure message. Cancelling action.");
            COlUIHandler.IgnoreNextSend = true;
            result = BasicRecipientTestResult.AlreadySent;
            return;
          }
          result = BasicRecipientTestResult.SendSecure;
          progressForm.Close();
        });
        vm.SendAnywaysCommand = new ActionCommand(() =>
        {
          result = BasicRecipientTestResult.SendUnsecure;
          progressForm.Close();
        });

        page.DataContext = vm;
        progressForm.Push(page, true);

        progressForm.SetOwnerToMainWindow();

        // get the recipients from the message object model
        var smtpRecipients = COlUtils.CSmtpRecipients.ResolveRecipients(mailItem, true); // pass true to get rid of BCC recipients
        // Sender comes from the sending account's SMTP address, else SenderEmailAddress, then is
        // resolved to a primary SMTP address so SameDomain can parse it.
        string sender;
        {
          // Generate a from e-mail for verification
          sender = mailItem.SendUsingAccount?.SmtpAddress ?? mailItem.SenderEmailAddress;
          var resolvedAddress = AddressResolver.CreateInstance(AddinModule.CurrentInstance.HostMajorVersion).Resolve(sender);
          sender = resolvedAddress.PrimarySmtpAddress;
        }

        vm.Recipients.AddRange(smtpRecipients.Recipients.Select(r => new BasicMessageRecipientViewModel
        {
          Address = r.Address,
          DisplayName = string.IsNullOrEmpty(r.Name) || r.Name == r.Address ? r.Address : ($"{r.Name} <{r.Address}>"),
          IsSameDomain = SameDomain(r.Address, sender),
        }));

        // Also true with no recipients, since All on an empty list is true; the dialog is then
        // never shown.
        if (vm.Recipients.All(r => r.IsSameDomain))
        {
          // then don't proceed
          return BasicRecipientTestResult.AllPassed;
        }

        var tasks = new List<Task>();

        // Hosts are lowercased so "X.ORG" and "x.org" match the names GetValidDomains returns.
        var recipientDomains = vm.Recipients.Select(r => Tuple.Create(r, (new MailAddress(r.Address)).Host.ToLower()));

        // One DNS task, awaited by every recipient task, so each distinct domain is looked up once
        // however many recipients share it.
        var domainTask = GetValidDomains(recipientDomains.Select(rd => rd.Item2));

        // grab the STARTTLS status of each recipient
        foreach (var rd in recipientDomains) // at this point it's secure to use closure here because we're not actually iterating consida they're all on the same thread
        {
          tasks.Add(Task.Run(async () =>
          { // now commit the possibly long-running tasks to a background thread that has network i/o.
            var r = rd.Item1;

            // validate the target exists at all
            bool tlsIsValid = false;
            var validDomains = await domainTask;

            // does the domain exist?
            if (!validDomains.Contains(rd.Item2))
            {
              tlsIsValid = false;
            }
            else
            {
              // grab the STARTTLS status
              tlsIsValid = await ValidateDomainCCC(rd.Item2);
            }


            // View model changes go through Runner; Consolidate runs after each recipient's
            // update.
            await AddinModule.CurrentInstance.Runner.Run(() =>
            {
              r.IsValid = tlsIsValid;
              vm.Consolidate();
            });

          }));
        }

        // now wait until they're all done
        Task.WhenAll(tasks)
          .ContinueWith(async (t) =>
          {
            // Only recipients whose IsValid is exactly true count; this is read before the loop
            // below marks leftovers failed.
            bool passed = vm.Recipients.All(r => r.IsValid == true); // if the check failed, we'll set it to failed later on
            await AddinModule.CurrentInstance.Runner.Run(() =>
            {
              vm.IsChecking = false;
              foreach (var recipient in vm.Recipients)
              {
                // A recipient still checking here never got an update, so it is shown as failed.
                if (recipient.IsChecking)
                {
                  recipient.IsChecking = false;
                  recipient.IsValid = false;
                  recipient.IsFailed = true;
                  // if not, we're committed regardless
                }
              }
              vm.InProgressVisibility = Visibility.Hidden;
            });
            // A fault in any task fails the whole check even if every recipient read as valid.
            if (t.IsFaulted)
            {
              passed = false;
            }
            if (passed)
            {
              result = BasicRecipientTestResult.AllPassed;

              await AddinModule.CurrentInstance.Runner.Run(() =>
              {
                vm.CancelVisibility = Visibility.Hidden;
                vm.PassedVisibility = Visibility.Visible;
              });

              // The passed state stays visible for half a second before the automatic close.
              await Task.Delay(TimeSpan.FromSeconds(.5));

              await AddinModule.CurrentInstance.Runner.Run(() =>
              {
                // Closing during the delay skips the header; the close handler then turns the
                // AllPassed result into DoNotSend.
                if (closedByUser)
                  return;
                AddHeaderAndFooter(mailItem);

                closeCmd.Automate(null);
              });
            }
            else
            {
              // On failure the dialog stays open for the user to choose Send Secure, Send Anyway
              // when visible, or close.
              result = BasicRecipientTestResult.DoNotSend;
              await AddinModule.CurrentInstance.Runner.Run(() =>
                {
                  vm.FailedVisibility = Visibility.Visible;
                  vm.CancelVisibility = Visibility.Hidden;
                });
            }
          });
        // Blocks until the dialog closes; the continuation's UI updates run through Runner
        // meanwhile.
        progressForm.ShowDialog();

        return result;



      }
      catch (Exception e)
      {
        // Any exception here, such as a FormatException from MailAddress on a malformed address,
        // yields DoNotSend.
        logger.Info(e, "Can't push a message to the progress page.");
        result = BasicRecipientTestResult.DoNotSend;
      }
      return result;
    }

    static async Task<ISet<string>> GetValidDomains(IEnumerable<string> domainNames)
    {
      // Duplicate names collapse so each domain is resolved once.
      var workload = new HashSet<string>(domainNames.Select(dom => dom));
      // A domain is valid when Dns.GetHostEntryAsync completes without throwing; each lambda
      // returns zero or one name, and SelectMany flattens them into the set.
      var valid = new HashSet<string>((await workload.ForEachAsync(10, async d =>
      {
        try
        {
          var result = await Dns.GetHostEntryAsync(d);

          return new[] { d };
        }
        catch (SocketException e)
        {
          // A SocketException, such as an unknown host, drops the domain without logging.
          return new string[0];
        }
        catch (Exception e)
        {
          // Any other error is logged and also drops the domain.
          logger.Error(e);
          return new string[0];
        }
      })).SelectMany(x => x));

      return valid;
    }

    private static async Task<bool> ValidateDomainCCC(string domain)
    {
      // True only when the directory reply's IsEncrypted is exactly true; null or false give
      // false.
      var isEncrypted = (await DirectoryClient.Instance.ExecuteTaskAsync(new PublicValidateDomain { Domain = domain })).Item2.IsEncrypted == true;
      return isEncrypted;
    }

    private static bool SameDomain(string address1, string address2)
    {
      // Lowercasing makes the host comparison case-insensitive; a malformed address throws, which
      // VerifyRecipients catches.
      var mailAddress1 = new MailAddress(address1.ToLower());
      var mailAddress2 = new MailAddress(address2.ToLower());

      return mailAddress1.Host == mailAddress2.Host;
    }

    /// <summary>
    /// Adds the TLS validation header to the top of an HTML message body.
    /// This is only done once all recipients have passed validation.
    /// </summary>
    static void AddHeaderAndFooter(Microsoft.Office.Interop.Outlook._MailItem mailItem)
    {
      var header = SecMsgResources.Instance[SecMsgAddinResourceKey.BasicRecipientsTLSValidation.HtmlHeader];
      var footer = SecMsgResources.Instance[SecMsgAddinResourceKey.BasicRecipientsTLSValidation.HtmlFooter];
      // Non-HTML bodies are left unchanged.
      if (mailItem.BodyFormat == OlBodyFormat.olFormatHTML)
      {
        var body = mailItem.HTMLBody;
        var match = rgxHeaderFooter.Match(body);
        if (match.Success)
        {
          var bodyAttribs = match.Value;
          // Only the body content group is replaced, so "<body x>Hi</body>" becomes "<body x>" +
          // header + "Hi</body>", keeping the body tag and anything after it.
          body = body.Remove(match.Groups["body_content"].Index, match.Groups["body_content"].Length);
          body = body.Insert(match.Groups["body_content"].Index, header + match.Groups["body_content"].Value);
          mailItem.HTMLBody = body;
        }
      }
    }
  }
}
