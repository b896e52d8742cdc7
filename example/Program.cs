/*
 * Console program for the port given as the first argument: Main calls Listen, waits for Enter,
 * prints the listener's State, then calls Close.
 */
using System;
using LFS_External;

namespace Example {
    /// <summary>
    /// Prints each datagram it receives as its length and its bytes in hex.
    /// </summary>
    class PrintingListener : UDPListener {

        public PrintingListener(int port) {
            _port = port;
        }

        protected override void DataReceived(byte[] data) {
            // BitConverter joins hex pairs with hyphens, so bytes 1 and 255 print "2 bytes:
            // 01-FF".
            Console.WriteLine(data.Length + " bytes: " + BitConverter.ToString(data));
        }
    }

    class Program {

        static void Main(string[] args) {
            // Throws if args[0] is missing or not an integer.
            PrintingListener listener = new PrintingListener(int.Parse(args[0]));
            listener.Listen();
            Console.WriteLine("Listening on port " + args[0] + "; press Enter to stop.");
            Console.ReadLine();
            Console.WriteLine(listener.State);
            listener.Close();
        }
    }
}
