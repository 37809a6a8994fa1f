/*
 * The named-pipe server the head-tracking companion writes to. Start opens the pipe of one device
 * and serves one client at a time on a thread-pool thread: each line the client writes is raised as
 * MessageReceived on that thread, and when the client goes the server waits for the next one. Stop
 * only cancels the wait or the read; it never waits for a handler, which may itself be waiting for
 * the UI thread that calls Stop.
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
        /// Ends when the token is cancelled. One pipe instance serves the clients in turn: after
        /// a client goes it is disconnected and waits for the next, so a client never finds the
        /// pipe missing. Any number of instances, so a restart does not clash with one still
        /// closing. A handler that throws ends it.
        /// </summary>
        private async Task Serve(string pipeName, CancellationToken token)
        {
            using (NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.In,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                while (!token.IsCancellationRequested)
                {
                    await pipe.WaitForConnectionAsync(token);
                    try
                    {
                        StreamReader reader = new StreamReader(pipe);
                        string line;
                        while ((line = await reader.ReadLineAsync(token)) != null)
                        {
                            MessageReceived?.Invoke(this, line);
                        }
                    }
                    catch (IOException)
                    {
                        // The client broke off; the next one is awaited.
                    }
                    pipe.Disconnect();
                }
            }
        }
    }
}
