using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Mono.Options;
using NLog;
using SecMsg.QueueMonitor.Queue;

namespace SecMsg.QueueMonitor
{
    /// <summary>
    /// The options the add-in starts QueueMonitor with:
    /// runall-toolbar [-stop-all] -op=PIPE -ip=PIPE. -op names the pipe QueueMonitor writes to,
    /// -ip the one it reads from.
    /// </summary>
    public class StartOptions
    {
        public bool RunAll { get; private set; }
        public bool StopAll { get; private set; }
        public string WritePipe { get; private set; }
        public string ReadPipe { get; private set; }

        public static StartOptions Parse(string[] args)
        {
            var options = new StartOptions();
            var rest = new OptionSet
            {
                { "stop-all", v => options.StopAll = v != null },
                { "op=", v => options.WritePipe = v },
                { "ip=", v => options.ReadPipe = v },
            }.Parse(args);
            options.RunAll = rest.Contains("runall-toolbar");
            return options;
        }
    }

    public static class Program
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan IdleTimeOut = TimeSpan.FromMinutes(5);

        /// <summary>The folder of the upload requests the add-in keeps until they are done.</summary>
        public static string UploadQueueFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelleMex", "Toolbar", "data", "upload-queue");

        private static string PidFile => Path.Combine(UploadQueueFolder, "queuemonitor.pid");

        [STAThread]
        public static int Main(string[] args)
        {
            var options = StartOptions.Parse(args);
            if (!options.RunAll || options.WritePipe == null || options.ReadPipe == null)
            {
                Console.Error.WriteLine("Usage: SecMsg.QueueMonitor runall-toolbar [-stop-all] -op=PIPE -ip=PIPE");
                return 2;
            }
            KeepProcessId(options.StopAll);
            return Run(options);
        }

        /// <summary>Creates the tray application and its queue, and runs them until exit.</summary>
        private static int Run(StartOptions options)
        {
            var app = new App(IdleTimeOut);
            var stop = new CancellationTokenSource();
            app.Exit += (s, e) => stop.Cancel();
            DisplayUpdater.Run(stop.Token);
            Task.Factory.StartNew(() => app.Runner.RunQueue(stop.Token, options.WritePipe, options.ReadPipe), TaskCreationOptions.LongRunning);
            var exitCode = app.Run();
            // The kept id goes with this monitor, unless a newer monitor has put its own there.
            if (File.Exists(PidFile) && File.ReadAllText(PidFile) == Process.GetCurrentProcess().Id.ToString())
                File.Delete(PidFile);
            return exitCode;
        }

        /// <summary>
        /// Leaves this monitor's process id in the queue folder; with stopOlder it first stops the
        /// monitor whose id is there, when that process is this program.
        /// </summary>
        private static void KeepProcessId(bool stopOlder)
        {
            var pidFile = PidFile;
            try
            {
                if (stopOlder && File.Exists(pidFile) && int.TryParse(File.ReadAllText(pidFile), out var pid) && pid != Process.GetCurrentProcess().Id)
                {
                    var older = Process.GetProcessById(pid);
                    if (older.ProcessName == Process.GetCurrentProcess().ProcessName)
                    {
                        older.Kill();
                        older.WaitForExit(5000);
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
            {
                logger.Info("No older monitor to stop: " + e.Message);
            }
            Directory.CreateDirectory(UploadQueueFolder);
            File.WriteAllText(pidFile, Process.GetCurrentProcess().Id.ToString());
        }
    }
}
