/*
 * The named-pipe server the head-tracking companion writes to. Start opens the pipe of one device
 * and serves its clients on thread-pool threads: each line a client writes is raised as
 * MessageReceived on that client's thread. Stop only cancels the waits and reads; it never waits
 * for a handler, which may itself be waiting for the UI thread that calls Stop.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    public class HeadTrackingPipeServer
    {
        /// <summary>
        /// One line without its line break, such as "HeadTracking,Angles,1,2,3".
        /// </summary>
        public event EventHandler<string> MessageReceived;

        /// <summary>
        /// Null while stopped.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// The pipe is named from the device's IDs in hex, for example HeadTracking_0D8C_0001, so
        /// the companion finds it from the IDs alone; usbDevicePath is not part of the name. A
        /// running server is stopped first.
        /// </summary>
        public void Start(string usbDevicePath, int vid, int pid)
        {
            Stop();
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;
            string pipeName = $"HeadTracking_{vid:X4}_{pid:X4}";
            Task.Run(() => Serve(pipeName, token));
        }

        /// <summary>
        /// Safe to call when stopped or never started.
        /// </summary>
        public void Stop()
        {
            _cts?.Cancel();
            _cts = null;
        }

        /// <summary>
        /// Ends when the token is cancelled. The next instance waits while a client is read, so a
        /// client that comes meanwhile always finds the pipe.
        /// </summary>
        private async Task Serve(string pipeName, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.In,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await pipe.WaitForConnectionAsync(token);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }
                _ = Read(pipe, token);
            }
        }

        /// <summary>
        /// A handler that throws ends the reading of this client.
        /// </summary>
        private async Task Read(NamedPipeServerStream pipe, CancellationToken token)
        {
            using (pipe)
            using (StreamReader reader = new StreamReader(pipe))
            {
                try
                {
                    string line;
                    while ((line = await reader.ReadLineAsync(token)) != null)
                    {
                        MessageReceived?.Invoke(this, line);
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is OperationCanceledException)
                {
                    // The client broke off, or the server stopped.
                }
            }
        }
    }
}
