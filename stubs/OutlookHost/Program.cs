// Stand-in for Outlook's part in starting the add-in, and no more: it creates the in-memory
// Outlook, creates the class whose ProgId is OutlookToolbar.AddinModule from the add-in assembly,
// connects it through the Add-in Express stand-in, then performs the user actions given on its
// command line, printing what happened and any exception with where it came from.
//
//   mono OutlookHost.exe --addin PATH/OutlookToolbar.dll [--directory URL] [--account EMAIL]
//        [--click NAME] [--compose "TO|SUBJECT|BODY|ATTACHMENT"] [--send] [--receive "FROM|SUBJECT|HTML"]
//        [--select SUBJECT] [--wait SECONDS] [--quit]
//
// --directory writes the directory address where the add-in reads it on a user's machine (the
// value CccUrl of HKCU\Software\PelleMex\Toolbar\Preferences\RuntimeOptions) before the add-in
// starts, so that it looks its services up at that address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace OutlookHost
{
    /// <summary>
    /// Reads the command line into the --addin, --directory and --account settings and an ordered
    /// list of every other flag, each taking the next argument as its value unless that argument
    /// starts with "--". It then builds the in-memory Outlook with one account and an active
    /// explorer, creates and connects the add-in module, and runs the actions in order with a short
    /// pump after each. A failed step prints its exception chain and the run goes on, except that a
    /// failed module creation returns 1, an unknown flag returns 2 and --quit returns 0.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string addinPath = null, directory = null, account = "alice@example.com";
            var actions = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < args.Length; i++)
            {
                var name = args[i];
                var value = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : null;
                switch (name)
                {
                    case "--addin": addinPath = value; break;
                    case "--directory": directory = value; break;
                    case "--account": account = value; break;
                    default: actions.Add(new KeyValuePair<string, string>(name, value)); break;
                }
            }
            if (addinPath == null)
            {
                Console.Error.WriteLine("Usage: OutlookHost --addin PATH/OutlookToolbar.dll [--directory URL] [--account EMAIL] [--click NAME] [--compose \"TO|SUBJECT|BODY|ATTACHMENT\"] [--send] [--receive \"FROM|SUBJECT|HTML\"] [--select SUBJECT] [--wait SECONDS] [--quit]");
                return 2;
            }

            var addin = Assembly.LoadFrom(Path.GetFullPath(addinPath));
            if (directory != null)
                Step("set the add-in's directory address to " + directory, () => SetDirectory(directory));

            var outlook = new OutlookApplication();
            var mailbox = outlook.AddAccount(account);
            var explorer = outlook.OpenExplorer();
            explorer.Activate();
            Console.WriteLine($"Outlook {outlook.Version} with account {account}");

            ADXAddinModule module = null;
            if (!Step("create the add-in OutlookToolbar.AddinModule", () => module = ADXHost.CreateModule(addin, "OutlookToolbar.AddinModule")))
                return 1;
            Step("connect the add-in (AddinInitialize, ribbon load, AddinStartupComplete)", () => ADXHost.Connect(module, outlook));
            // Unlike Outlook, which runs its message loop all the time, this host runs the
            // add-in's posted work and timers only during Pump calls: here, after each action, and
            // on --wait.
            Pump(TimeSpan.FromSeconds(1));

            MailItem composed = null;
            foreach (var action in actions)
            {
                switch (action.Key)
                {
                    case "--click":
                        Step("click " + action.Value, () =>
                        {
                            try
                            {
                                ADXHost.ClickRibbonControl(module, action.Value);
                            }
                            catch (ArgumentException)
                            {
                                ADXHost.ClickCommandBarControl(module, action.Value);
                            }
                        });
                        break;
                    case "--compose":
                        Step("compose " + action.Value, () =>
                        {
                            var parts = (action.Value ?? "").Split('|');
                            composed = outlook.CreateItem(OlItemType.olMailItem);
                            composed.To = parts.ElementAtOrDefault(0);
                            composed.Subject = parts.ElementAtOrDefault(1);
                            composed.HTMLBody = parts.ElementAtOrDefault(2);
                            if (!string.IsNullOrEmpty(parts.ElementAtOrDefault(3)))
                                composed.Attachments.Add(Path.GetFullPath(parts[3]));
                            outlook.OpenInspector(composed);
                        });
                        break;
                    case "--send":
                        Step("send the composed mail", () =>
                        {
                            composed.Send();
                            Console.WriteLine("  sent: " + composed.Sent + ", in folder " + ((MAPIFolder)composed.Parent).Name);
                        });
                        break;
                    case "--receive":
                        Step("receive " + action.Value, () =>
                        {
                            var parts = (action.Value ?? "").Split('|');
                            outlook.ReceiveMail(parts.ElementAtOrDefault(0), mailbox, parts.ElementAtOrDefault(1), parts.ElementAtOrDefault(2), "");
                        });
                        break;
                    case "--select":
                        Step("select " + action.Value, () =>
                        {
                            var folder = explorer.CurrentFolder;
                            var item = folder.Items.Cast<object>().OfType<MailItem>().First(m => m.Subject == action.Value);
                            explorer.Select(item);
                        });
                        break;
                    case "--wait":
                        Pump(TimeSpan.FromSeconds(double.Parse(action.Value ?? "1")));
                        break;
                    case "--quit":
                        Step("quit Outlook (AddinBeginShutdown)", () =>
                        {
                            outlook.Quit();
                            ADXHost.Disconnect(module);
                        });
                        return 0;
                    default:
                        Console.Error.WriteLine("Unknown action " + action.Key);
                        return 2;
                }
                Pump(TimeSpan.FromMilliseconds(200));
            }
            return 0;
        }

        /// <summary>Writes the directory address into the add-in's RuntimeOptions registry key.</summary>
        private static void SetDirectory(string url)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\PelleMex\Toolbar\Preferences\RuntimeOptions"))
                key.SetValue("CccUrl", url);
        }

        /// <summary>Runs one user action and prints its outcome; false when it threw.</summary>
        private static bool Step(string what, System.Action action)
        {
            Console.WriteLine("> " + what);
            try
            {
                action();
                Console.WriteLine("  done");
                return true;
            }
            catch (Exception e)
            {
                for (var x = e; x != null; x = x.InnerException)
                    Console.WriteLine($"  {x.GetType().Name}: {x.Message}{Environment.NewLine}    at {x.StackTrace?.Split('\n').FirstOrDefault()?.Trim()}");
                return false;
            }
        }

        /// <summary>Lets posted work and timers of the add-in run on this thread for a while.</summary>
        private static void Pump(TimeSpan time)
        {
            var end = DateTime.Now + time;
            while (DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
