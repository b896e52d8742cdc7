/*
 * Tests a UDPListener subclass that binds a free loopback port, records each datagram handed to
 * DataReceived, and checks the State it reports. Each test runs Listen, then sends, then Close.
 * Sends are retried because the receive loop may not be ready when Listen returns.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace LFS_External.Tests {
    public class UDPListenerTests {

        /// <summary>
        /// Listens on a free port and records what DataReceived gets.
        /// </summary>
        class Recorder : UDPListener {
            /// <summary>
            /// A blocking queue lets the test thread wait, with a timeout, for data added by the
            /// receive side.
            /// </summary>
            public readonly BlockingCollection<byte[]> Received = new BlockingCollection<byte[]>();
            readonly UdpClient sender = new UdpClient();

            public Recorder() {
                // Port 0 makes the OS pick a free port. The probe is disposed so the listener can
                // bind that port.
                using (UdpClient probe = new UdpClient(0)) {
                    _port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
                }
            }

            public int Port { get { return _port; } }

            protected override void DataReceived(byte[] data) {
                Received.Add(data);
            }

            // Sends until the datagram arrives, for at most five seconds.
            public void SendUntilReceived(params byte[] data) {
                byte[] got = null;
                // 25 tries of 200 ms each give the five-second limit.
                for (int i = 0; got == null && i < 25; i++) {
                    sender.Send(data, data.Length, "127.0.0.1", _port);
                    Received.TryTake(out got, 200);
                }
                // Array equality compares contents, so extra or missing bytes fail the test.
                Assert.Equal(data, got);
            }
        }

        [Fact]
        public void ListenHandsEachDatagramSizedToItAndStartsOnce() {
            Recorder listener = new Recorder();
            listener.Listen();
            // The second Listen must leave the one running loop as it is.
            listener.Listen();
            listener.SendUntilReceived(104, 101, 108, 108, 111);
            Assert.Equal(UDPListener.enuState.Listening, listener.State);
            listener.Close();
        }

        [Fact]
        public void CloseWakesTheLoopWithOneByteOnce() {
            Recorder listener = new Recorder();
            listener.Listen();
            listener.SendUntilReceived(1, 2);
            listener.Close();
            Assert.Equal(UDPListener.enuState.Closed, listener.State);
            // Close is expected to deliver a single zero byte to DataReceived.
            Assert.True(listener.Received.TryTake(out byte[] wake, 5000));
            Assert.Equal(new byte[1], wake);
            listener.Close();
        }

        [Fact]
        public void BusyPortGoesBackToClosedSoListenCanStartAgain() {
            Recorder listener = new Recorder();
            // Holder occupies the port so that every Listen fails to bind and must return to
            // Closed.
            using (UdpClient holder = new UdpClient(listener.Port)) {
                for (int i = 0; i < 10; i++) {
                    listener.Listen();
                    Assert.True(SpinWait.SpinUntil(() => listener.State == UDPListener.enuState.Closed, 5000));
                }
            }
            // Once holder is disposed, the same listener must bind and receive normally.
            listener.Listen();
            listener.SendUntilReceived(1);
            listener.Close();
        }
    }
}
