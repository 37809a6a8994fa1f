/*
 * Runs the head-tracking named pipe server in process, writes text lines into it as a pipe client
 * and collects what its MessageReceived event delivers. The client builds the pipe name from the
 * same two numbers passed to Start, each formatted as four hex digits, so the two sides must agree
 * on that format.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using ElmeZa.UI.EffectControls.HeadTracking;
using Xunit;

namespace ElmeZa.UI.Tests
{
    public class HeadTrackingPipeServerTests
    {
        /// <summary>
        /// A random id from 0 to 65534 keeps the pipe name apart from other runs, and the second
        /// test adds one to get a pipe of its own.
        /// </summary>
        private static readonly int Pid = Random.Shared.Next(0xFFFF);

        private static void Send(string line)
        {
            // Each call opens and closes its own client, so two calls check that the server
            // accepts a new connection after the previous one ends.
            using var client = new NamedPipeClientStream(".", $"HeadTracking_E1E1_{Pid:X4}", PipeDirection.Out);
            client.Connect(5000);
            using var writer = new StreamWriter(client) { AutoFlush = true };
            writer.WriteLine(line);
        }

        [Fact]
        public void LinesOfReconnectingClientsArriveAndStopTwiceIsSafe()
        {
            var messages = new BlockingCollection<string>();
            var server = new HeadTrackingPipeServer();
            server.MessageReceived += (sender, message) => messages.Add(message);
            server.Start(@"\\?\usb#test", 0xE1E1, Pid);

            Send("HeadTracking,Angles,1,2,3");
            Assert.True(messages.TryTake(out string first, 5000));
            Assert.Equal("HeadTracking,Angles,1,2,3", first);

            Send("HeadTracking,StopSendingData");
            Assert.True(messages.TryTake(out string second, 5000));
            Assert.Equal("HeadTracking,StopSendingData", second);

            server.Stop();
            server.Stop();
        }

        [Fact]
        public void StopDoesNotWaitForABlockedHandler()
        {
            using var received = new ManualResetEventSlim();
            using var release = new ManualResetEventSlim();
            var server = new HeadTrackingPipeServer();
            server.MessageReceived += (sender, message) => { received.Set(); release.Wait(); };
            server.Start(@"\\?\usb#test", 0xE1E1, Pid + 1);

            using var client = new NamedPipeClientStream(".", $"HeadTracking_E1E1_{Pid + 1:X4}", PipeDirection.Out);
            client.Connect(5000);
            new StreamWriter(client) { AutoFlush = true }.WriteLine("HeadTracking,Angles,1,2,3");
            Assert.True(received.Wait(5000));

            // Stop runs on another task with a five second limit while the handler still blocks,
            // and release is set only afterwards so the handler can return.
            Assert.True(Task.Run(server.Stop).Wait(5000));
            release.Set();
        }
    }
}
