namespace Evritix.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    using Evritix.Library;
    using Evritix.WidgetBuilder;

    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Plays the phone in a test: a MobileDeviceConnectionManager with WidgetBuilderMobileDevice
    /// bound, and a TcpClient and UdpClient on 127.0.0.1:58008. Dispose ends the device and stops
    /// listening.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        private readonly TcpClient tcp;
        private readonly StreamReader reader;
        private readonly List<JObject> received = new List<JObject>();
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter log = new StringWriter();

        /// <param name="consoleLog">Binds ConsoleLogger and captures the console in Log.</param>
        public Phone(bool consoleLog = false)
        {
            Bindings.Bind<MobileDevice, WidgetBuilderMobileDevice>();
            if (consoleLog)
            {
                Bindings.Bind<ILogger, ConsoleLogger>();
                Console.SetOut(TextWriter.Synchronized(this.log));
            }

            this.Manager = new MobileDeviceConnectionManager();
            this.Manager.NewMobileDeviceConnection += (sender, args) => this.Device = (WidgetBuilderMobileDevice)args.MobileDevice;
            this.Manager.BeginListening();
            this.tcp = Connect();
            this.reader = new StreamReader(this.tcp.GetStream(), Encoding.UTF8);
            Wait(() => this.Device != null);
        }

        public MobileDeviceConnectionManager Manager { get; private set; }

        public WidgetBuilderMobileDevice Device { get; private set; }

        public string Log
        {
            get { return this.log.ToString(); }
        }

        /// <summary>
        /// Connects to 127.0.0.1:58008, trying again while the listener is not yet there.
        /// </summary>
        public static TcpClient Connect()
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new TcpClient("127.0.0.1", 58008);
                }
                catch (SocketException)
                {
                    if (attempt == 100)
                    {
                        throw;
                    }

                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Waits up to five seconds for the condition; a live table such as the device's Widgets may
        /// change while the condition reads it, which counts as not yet.
        /// </summary>
        public static void Wait(Func<bool> condition)
        {
            Func<bool> safe = () =>
                {
                    try
                    {
                        return condition();
                    }
                    catch (InvalidOperationException)
                    {
                        return false;
                    }
                };
            if (!SpinWait.SpinUntil(safe, 5000))
            {
                throw new TimeoutException("Condition not met.");
            }
        }

        /// <summary>
        /// Returns the next item the library sends that matches, skipping the others; a line is a
        /// JSON array of items.
        /// </summary>
        public JObject Next(Func<JObject, bool> match)
        {
            while (true)
            {
                int index = this.received.FindIndex(item => match(item));
                if (index >= 0)
                {
                    JObject item = this.received[index];
                    this.received.RemoveRange(0, index + 1);
                    return item;
                }

                this.received.Clear();
                // Not the socket's receive timeout: under Mono each collection restarts it.
                var read = this.reader.ReadLineAsync();
                if (!read.Wait(5000))
                {
                    throw new TimeoutException("No line from the library.");
                }

                string line = read.Result;
                if (line == null)
                {
                    throw new EndOfStreamException();
                }

                foreach (JToken item in JArray.Parse(line))
                {
                    this.received.Add((JObject)item);
                }
            }
        }

        public JObject Next(string message)
        {
            return this.Next(item => (string)item["message"] == message);
        }

        public void Send(string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            this.tcp.GetStream().Write(bytes, 0, bytes.Length);
        }

        public void Udp(string json)
        {
            using (var udp = new UdpClient())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                udp.Send(bytes, bytes.Length, "127.0.0.1", 58008);
            }
        }

        public void Dispose()
        {
            try
            {
                if (this.Device != null && this.Device.Active)
                {
                    this.Send("{\"message\":\"disconnect\",\"type\":\"SYN\"}");
                    Wait(() => !this.Device.Active);
                }
            }
            finally
            {
                this.Manager.StopListening();
                Wait(() => !this.Manager.Listening);
                this.tcp.Close();
                Console.SetOut(this.console);
            }
        }
    }
}
