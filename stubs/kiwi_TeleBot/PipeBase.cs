// Replacement for the TeleBot program's pipe base class (kiwi_TeleBot), doing the real work:
// a named-pipe server that waits for one client at a time, hands each UTF-8 message it reads to
// MessageReceived, reports its state on StatusChanged and writes replies with SendMessageAsync.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace kiwi_TeleBot
{
    public abstract class PipeBase
    {
        protected string pipeName;
        protected NamedPipeServerStream pipeServer;

        // Fields rather than events, so that a derived server can invoke them.
        public Action<string> MessageReceived;
        public Action<string> StatusChanged;

        private CancellationTokenSource cancellationTokenSource;

        protected PipeBase(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public void Start()
        {
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = cancellationTokenSource.Token;
            Task.Run(() => Run(token));
        }

        public void Stop()
        {
            cancellationTokenSource?.Cancel();
            pipeServer?.Dispose();
        }

        protected abstract Task Run(CancellationToken cancellationToken);

        /// <summary>
        /// Until cancelled: connect (the derived server makes the pipe and waits for a client),
        /// read messages until the client leaves, then wait for the next client.
        /// </summary>
        protected async Task HandleConnectionAsync(Func<CancellationToken, Task> connect, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await connect(cancellationToken);
                    StatusChanged?.Invoke("Client connected.");

                    byte[] buffer = new byte[4096];
                    using MemoryStream message = new MemoryStream();
                    while (pipeServer.IsConnected)
                    {
                        int read = await pipeServer.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                        if (read == 0)
                            break;

                        message.Write(buffer, 0, read);
                        if (pipeServer.IsMessageComplete)
                        {
                            MessageReceived?.Invoke(Encoding.UTF8.GetString(message.ToArray()));
                            message.SetLength(0);
                        }
                    }
                    StatusChanged?.Invoke("Client disconnected.");
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    StatusChanged?.Invoke("Pipe error: " + ex.Message);
                }
                finally
                {
                    pipeServer?.Dispose();
                }
            }
        }

        public async Task SendMessageAsync(string message)
        {
            if (pipeServer == null || !pipeServer.IsConnected)
            {
                StatusChanged?.Invoke("No client connected.");
                return;
            }

            byte[] data = Encoding.UTF8.GetBytes(message);
            await pipeServer.WriteAsync(data, 0, data.Length);
            await pipeServer.FlushAsync();
        }
    }
}
