using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;

namespace BasicMq
{
    /// <summary>
    /// One message read from a PipeQueue. Ack() ends it: its saved copy is dropped.
    /// </summary>
    public class QueueMessage<T> where T : class
    {
        [JsonIgnore]
        internal PipeQueue<T> Owner { get; set; }

        public string Id { get; set; }

        public T Data { get; set; }

        /// <summary>
        /// The message as it came over the pipe.
        /// </summary>
        [JsonIgnore]
        public string Json { get; internal set; }

        public void Ack()
        {
            Owner?.Drop(Id);
        }
    }

    /// <summary>
    /// A two-way message queue between two processes over a pair of named pipes, one message a
    /// line of JSON. The side that listens creates the pipes and names them; the other connects
    /// to them by name. Messages written before the other side is there wait for it. A message
    /// written to be kept is also saved in the queue's folder until it is acked, so the other side
    /// picks it up from there after a restart.
    /// </summary>
    public class PipeQueue<T> : IDisposable where T : class
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private readonly string folder;
        private readonly BlockingCollection<QueueMessage<T>> incoming = new BlockingCollection<QueueMessage<T>>();
        private readonly BlockingCollection<string> outgoing = new BlockingCollection<string>();
        private readonly ConcurrentDictionary<string, bool> known = new ConcurrentDictionary<string, bool>();
        private CancellationTokenSource connection;
        private PipeStream input;
        private PipeStream output;

        public PipeQueue(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// Raised when the other side closes its end.
        /// </summary>
        public event EventHandler PipeClosed;

        /// <summary>
        /// Sees each message read from the pipe before it is queued; true keeps it out of the queue.
        /// </summary>
        public Func<QueueMessage<T>, bool> Intercept { get; set; }

        /// <summary>
        /// True while the pipes are open, from Listen or Connect until the other side leaves.
        /// </summary>
        public bool IsOpen => connection != null && !connection.IsCancellationRequested;

        /// <summary>
        /// Creates a new pair of pipes and waits for the other side in the background.
        /// </summary>
        public void Listen(CancellationToken token, out string writeName, out string readName)
        {
            var id = Guid.NewGuid().ToString("N");
            writeName = "secmsg-queue-" + id + "-w";
            readName = "secmsg-queue-" + id + "-r";
            var writePipe = new NamedPipeServerStream(writeName, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var readPipe = new NamedPipeServerStream(readName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            Open(readPipe, writePipe, token, async () =>
            {
                await writePipe.WaitForConnectionAsync(connection.Token);
                await readPipe.WaitForConnectionAsync(connection.Token);
            });
        }

        /// <summary>
        /// Connects to the pipes the other side listens on, and takes up the saved messages.
        /// </summary>
        public void Connect(string writeName, string readName, CancellationToken token)
        {
            var writePipe = new NamedPipeClientStream(".", writeName, PipeDirection.Out, PipeOptions.Asynchronous);
            var readPipe = new NamedPipeClientStream(".", readName, PipeDirection.In, PipeOptions.Asynchronous);
            foreach (var message in LoadSaved())
                incoming.Add(message);
            Open(readPipe, writePipe, token, async () =>
            {
                // The listening side waits for its write pipe first, which is this side's read pipe.
                await readPipe.ConnectAsync(connection.Token);
                await writePipe.ConnectAsync(connection.Token);
            });
        }

        private void Open(PipeStream readPipe, PipeStream writePipe, CancellationToken token, Func<Task> connect)
        {
            connection = CancellationTokenSource.CreateLinkedTokenSource(token);
            input = readPipe;
            output = writePipe;
            var current = connection;
            Task.Run(async () =>
            {
                try
                {
                    await connect();
                    Task.Run(() => WriteLoop(writePipe, current.Token));
                    ReadLoop(readPipe, current.Token);
                }
                catch (Exception e) when (e is OperationCanceledException || e is IOException || e is ObjectDisposedException)
                {
                    logger.Info("Queue pipe ended: " + e.Message);
                }
                finally
                {
                    var closed = !current.IsCancellationRequested;
                    current.Cancel();
                    if (closed)
                        PipeClosed?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        private void ReadLoop(PipeStream pipe, CancellationToken token)
        {
            using (var reader = new StreamReader(pipe, new UTF8Encoding(false)))
            {
                string line;
                while (!token.IsCancellationRequested && (line = reader.ReadLine()) != null)
                {
                    var message = JsonConvert.DeserializeObject<QueueMessage<T>>(line);
                    if (message == null || !known.TryAdd(message.Id, true))
                        continue;
                    message.Json = line;
                    message.Owner = this;
                    if (Intercept?.Invoke(message) != true)
                        incoming.Add(message);
                }
            }
        }

        private void WriteLoop(PipeStream pipe, CancellationToken token)
        {
            var writer = new StreamWriter(pipe, new UTF8Encoding(false));
            string line = null;
            try
            {
                while (true)
                {
                    line = outgoing.Take(token);
                    writer.WriteLine(line);
                    writer.Flush();
                    line = null;
                }
            }
            catch (Exception e) when (e is OperationCanceledException || e is IOException || e is ObjectDisposedException)
            {
                // A line the other side did not get goes out again on the next connection.
                if (line != null)
                    outgoing.Add(line);
            }
        }

        /// <summary>
        /// The next message; null when the token is cancelled or the queue disposed.
        /// </summary>
        public QueueMessage<T> ReadObject(CancellationToken token)
        {
            try
            {
                return incoming.Take(token);
            }
            catch (OperationCanceledException)
            {
                return null;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends a message to the other side; with keep, a copy stays in the folder until acked.
        /// </summary>
        public void WriteObject(T data, bool keep = false)
        {
            var message = new QueueMessage<T> { Id = Guid.NewGuid().ToString("N"), Data = data };
            var line = JsonConvert.SerializeObject(message);
            if (keep && folder != null)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllText(SavedPath(message.Id), line, Encoding.UTF8);
            }
            outgoing.Add(line);
        }

        /// <summary>
        /// Puts a message read earlier back in this side's queue, with its data as it is now; its
        /// saved copy is written again, also after an ack, so it outlives a restart.
        /// </summary>
        public void ReEnqueue(QueueMessage<T> message)
        {
            message.Json = JsonConvert.SerializeObject(message);
            if (folder != null)
                File.WriteAllText(SavedPath(message.Id), message.Json, Encoding.UTF8);
            incoming.Add(message);
        }

        /// <summary>
        /// Named pipes are opened by name, so this side holds no copy of the other side's handles.
        /// </summary>
        public void DisposeLocalCopyOfHandles()
        {
        }

        public void Close()
        {
            connection?.Cancel();
            input?.Dispose();
            output?.Dispose();
        }

        public void Dispose()
        {
            Close();
            incoming.CompleteAdding();
        }

        internal void Drop(string id)
        {
            if (folder != null && id != null && File.Exists(SavedPath(id)))
                File.Delete(SavedPath(id));
        }

        private IEnumerable<QueueMessage<T>> LoadSaved()
        {
            if (folder == null || !Directory.Exists(folder))
                yield break;
            foreach (var file in Directory.GetFiles(folder, "*.msg"))
            {
                QueueMessage<T> message = null;
                try
                {
                    var line = File.ReadAllText(file, Encoding.UTF8);
                    message = JsonConvert.DeserializeObject<QueueMessage<T>>(line);
                    message.Json = line;
                    message.Owner = this;
                }
                catch (Exception e)
                {
                    logger.Warn(e, "Can't read saved queue message {0}.", file);
                }
                if (message != null && known.TryAdd(message.Id, true))
                    yield return message;
            }
        }

        private string SavedPath(string id)
        {
            return Path.Combine(folder, id + ".msg");
        }
    }
}
