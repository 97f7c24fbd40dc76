/*
 * Pipe server whose connection step creates a server stream, reports that it is waiting, and waits
 * for a client; the rest of the run is left to HandleConnectionAsync from PipeBase.
 */
using kiwi_TeleBot;
using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace AllCoinView_v1
{
    // PipeServer 클래스
    public class PipeServer : PipeBase
    {
        public PipeServer(string pipeName) : base(pipeName)
        {
        }

        protected override async Task Run(CancellationToken cancellationToken)
        {
            await HandleConnectionAsync(async token =>
            {
                // Allows one server instance, uses message mode and asynchronous I/O; the wait
                // ends when a client connects or the token is cancelled.
                pipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
                StatusChanged?.Invoke("Waiting for client connection...");
                await pipeServer.WaitForConnectionAsync(token);
            }, cancellationToken); // CancellationToken을 전달
        }
    }
}
