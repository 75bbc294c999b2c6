/*
 * Accepts one SMTP connection at a time on a background thread, sends a fixed success reply to
 * each command, and for each DATA command stores the RCPT TO lines gathered so far followed by the
 * data lines, each ended with "\n". The test thread reads Messages and calls WaitForMessage while
 * Serve adds to the list under a lock on it. Dispose stops the listener, which makes
 * AcceptTcpClient throw, and the catch then ends the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BikeGuard.Tests
{
    /// <summary>
    /// A small SMTP server on 127.0.0.1 that keeps each message it receives (envelope recipients and data)
    /// </summary>
    public sealed class SmtpListener : IDisposable
    {
        private readonly TcpListener m_listener;
        public readonly List<string> Messages = new List<string>();

        /// <summary>
        /// Port 0 lets the system choose a free port, which Port then reports.
        /// </summary>
        public SmtpListener(int port = 0)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; }
        }

        public string WaitForMessage()
        {
            // Polls up to 100 times, 100 ms apart, about ten seconds. It then returns the latest
            // message, or null if none arrived.
            for (int i = 0; i < 100 && Messages.Count == 0; i++)
                Thread.Sleep(100);
            lock (Messages)
                return Messages.Count == 0 ? null : Messages[Messages.Count - 1];
        }

        private void Serve()
        {
            try
            {
                while (true)
                    using (var client = m_listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream))
                    using (var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 localhost");
                        // message collects text for the current connection, starting empty at each
                        // accept.
                        var message = "";
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // An upper-cased copy is used for matching so lower-case commands are
                            // recognized too, while the original line is what gets stored.
                            var command = line.ToUpperInvariant();
                            if (command.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                // Data ends at a line that holds only a full stop, which is not
                                // stored.
                                while ((line = reader.ReadLine()) != null && line != ".")
                                    message += line + "\n";
                                lock (Messages)
                                    Messages.Add(message);
                                writer.WriteLine("250 queued");
                            }
                            else if (command.StartsWith("QUIT"))
                            {
                                writer.WriteLine("221 bye");
                                break;
                            }
                            else
                            {
                                // Only RCPT TO lines are recorded. HELO, MAIL FROM and any other
                                // command just receive 250.
                                if (command.StartsWith("RCPT TO:"))
                                    message += line + "\n";
                                writer.WriteLine("250 ok");
                            }
                        }
                    }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        public void Dispose()
        {
            m_listener.Stop();
        }
    }
}
