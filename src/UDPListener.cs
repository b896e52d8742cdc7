using System;
using System.Threading;
using System.Net.Sockets;
using System.Net;

namespace LFS_External {
    /// <summary>
    /// Base class for listening on a UDP port.
    /// </summary>
    public abstract class UDPListener {

        // protected fields and properties
        protected int _port;

        // private variables
        private UdpClient udpClient;
        private Thread udpThread;
        private IPEndPoint udpEP;
        private bool _exit = false;
        private enuState _state = enuState.Closed;

        /// <summary>
        /// Event for the Data Recieved from the UDP Port
        /// </summary>
        /// <param name="data">[in] byte array containing the incoming data</param>
        protected abstract void DataReceived(byte[] data);

        public void Listen() {
            // Calling Listen again while listening starts no extra thread.
            if (_state == enuState.Listening)
                return;

            // Wait for the previous loop to end, so it cannot miss its exit flag and keep the port.
            udpThread?.Join();
            _exit = false;
            _state = enuState.Listening;
            udpThread = new Thread(UDPListen);
            udpThread.Start();
        }

        private void UDPListen() {
            // bind udp to port
            try {
                udpEP = new IPEndPoint(IPAddress.Any, _port);
                udpClient = new UdpClient(udpEP);
            } catch (Exception) {
                // If the port cannot be bound, the listener goes back to Closed, so Listen can
                // start it again.
                _state = enuState.Closed;
                _exit = true;
                return; // exit
            }

            while (!(_exit)) {
                // Blocks until a datagram arrives, returns an array sized to it, and overwrites
                // udpEP with the sender's endpoint.
                byte[] data = udpClient.Receive(ref udpEP);
                DataReceived(data);
            }
            udpClient.Close();
        }
       
        /// <summary>
        /// stop listening and close the socket
        /// </summary>
        public void Close() {

            if (_state == enuState.Closed)
                return;
            _exit = true;
            byte[] data = new byte[1];
            // Receive blocks until a datagram arrives, so sending a 1-byte packet to our own port
            // wakes the loop to see _exit. DataReceived also gets this packet before the loop
            // ends. A socket of its own sends it, as the loop may not have bound yet.
            using (UdpClient waker = new UdpClient()) {
                waker.Send(data, 1, "localhost", _port);
            }
            _state = enuState.Closed;
        }

        #region Properties

        public enum enuState {
            Closed,
            Listening,
        }
        public enuState State {
            get { return _state; }
        }
        #endregion

    }
}
