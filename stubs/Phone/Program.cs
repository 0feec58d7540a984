// Stand-in for the phone app (a device), so the library can be run without a phone.
// Usage: Phone.exe [host] [port] [type:identifier ...]
// It connects by TCP to host:port (default 127.0.0.1 58008) and prints every line it receives.
// It answers getSensors with the sensors named in its arguments and a disconnect SYN with an
// ACK, and ends once the library closes the connection. Lines typed on standard input:
// "udp <json>" sends the JSON as one datagram to host:port; "disconnect" sends a disconnect
// SYN; any other line is sent over TCP as it is.
namespace Evritix.Phone
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    internal static class Program
    {
        private static int Main(string[] args)
        {
            string[] plain = args.Where(arg => !arg.Contains(":")).ToArray();
            string host = plain.Length > 0 ? plain[0] : "127.0.0.1";
            int port = plain.Length > 1 ? int.Parse(plain[1]) : 58008;
            var sensors = new JArray(args.Where(arg => arg.Contains(":")).Select(arg => arg.Split(new[] { ':' }, 2))
                .Select(pair => new JObject { { "type", pair[0] }, { "identifier", pair[1] }, { "active", false } }));

            var tcp = new TcpClient(host, port);
            var writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
            var udp = new UdpClient();

            var listener = new Thread(() =>
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Console.WriteLine(line);
                        foreach (JToken item in JArray.Parse(line))
                        {
                            if ((string)item["message"] == "getSensors")
                            {
                                Send(writer, new JObject { { "message", "availableSensors" }, { "sensors", sensors } }.ToString(Formatting.None));
                            }
                            else if ((string)item["message"] == "disconnect" && (string)item["type"] == "SYN")
                            {
                                Send(writer, "{\"message\":\"disconnect\",\"type\":\"ACK\"}");
                            }
                        }
                    }

                    Console.WriteLine("Connection closed.");
                    Environment.Exit(0);
                });
            listener.Start();

            string input;
            while ((input = Console.ReadLine()) != null)
            {
                if (input.StartsWith("udp "))
                {
                    byte[] datagram = Encoding.UTF8.GetBytes(input.Substring(4));
                    udp.Send(datagram, datagram.Length, host, port);
                }
                else if (input == "disconnect")
                {
                    Send(writer, "{\"message\":\"disconnect\",\"type\":\"SYN\"}");
                }
                else
                {
                    Send(writer, input);
                }
            }

            listener.Join();
            return 0;
        }

        private static void Send(StreamWriter writer, string line)
        {
            lock (writer)
            {
                writer.Write(line + "\n");
            }
        }
    }
}
