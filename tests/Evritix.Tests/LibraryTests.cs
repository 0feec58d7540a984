[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Evritix.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;

    using Evritix.Library;
    using Evritix.Library.Messages;
    using Evritix.Library.Sensors;

    using Xunit;

    public class LibraryTests
    {
        /// <summary>
        /// Of the seven entries, acc, gyro, orient and rot are expected to become sensors. "bad"
        /// has a non-boolean active value and another entry has no identifier, which are the two
        /// malformed entries counted later. Light.Ambient is a type the library can't resolve.
        /// </summary>
        private const string Sensors = "{\"message\":\"availableSensors\",\"sensors\":["
            + "{\"type\":\"Movement.Accelerometer\",\"identifier\":\"acc\",\"active\":false},"
            + "{\"type\":\"Movement.Gyroscope.X\",\"identifier\":\"gyro\",\"active\":false},"
            + "{\"type\":\"Movement.Orientation\",\"identifier\":\"orient\",\"active\":false},"
            + "{\"type\":\"Movement.RotationVector\",\"identifier\":\"rot\",\"active\":true},"
            + "{\"type\":\"Movement.Accelerometer\",\"identifier\":\"bad\",\"active\":\"yes\"},"
            + "{\"type\":\"Movement.Accelerometer\",\"active\":false},"
            + "{\"type\":\"Light.Ambient\",\"identifier\":\"light\",\"active\":false}]}";

        [Fact]
        public void AcceptsAPhoneThroughTheBoundClassesAndStopsListening()
        {
            using (var phone = new Phone(consoleLog: true))
            {
                // The library is expected to ask a newly connected device for its sensors before
                // anything else.
                Assert.NotNull(phone.Next("getSensors"));
                Assert.Contains("INFO:   New mobile device connected.", phone.Log);

                // Listening starts again at once; a second phone on the same address is refused
                // and closed, and listening goes on.
                phone.Manager.StopListening();
                phone.Manager.BeginListening();
                // ReadAsync completing with 0 bytes within 5000 ms means the server closed the
                // second socket, rather than leaving it hanging.
                using (var second = Phone.Connect())
                {
                    var read = second.GetStream().ReadAsync(new byte[1], 0, 1);
                    Assert.True(read.Wait(5000) && read.Result == 0);
                }

                Assert.Contains("ERROR:  Accepting a mobile device connection failed", phone.Log);
                Assert.True(phone.Manager.Listening);
            }

            // After disposal nothing listens on the port any more, so a fresh connection is
            // refused.
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 58008));
        }

        [Fact]
        public void TheDefaultLoggerWritesToTheDebugOutput()
        {
            var output = new StringWriter();
            // Wrapped in TextWriter.Synchronized because the logger may write from a thread other
            // than the test's.
            var listener = new TextWriterTraceListener(TextWriter.Synchronized(output));
            Trace.Listeners.Add(listener);
            try
            {
                new Phone().Dispose();
            }
            finally
            {
                // Removed in finally so the listener can't collect output from later tests even if
                // this one fails.
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains("INFO:   Started listening for new mobile device connections.", output.ToString());
        }

        [Fact]
        public void DiscoversSensorsByTypePathAndSkipsUnknownTypes()
        {
            using (var phone = new Phone(consoleLog: true))
            {
                phone.Send(Sensors);
                // Light.Ambient is the last entry, so the test takes its log line as the sign that
                // the whole message has been handled.
                Phone.Wait(() => phone.Log.Contains("Light.Ambient could not be resolved"));
                Assert.Equal(2, phone.Log.Split('\n').Count(line => line.Contains("Malformed sensor entry skipped")));
                var sensors = phone.Device.Sensors.ToDictionary(sensor => sensor.Identifier);
                Assert.Equal(new[] { "acc", "gyro", "orient", "rot" }, sensors.Keys.OrderBy(key => key));
                Assert.IsType<Accelerometer>(sensors["acc"]);
                // The test expects "Movement.Gyroscope.X" to resolve to Gyroscope, so an extra
                // trailing segment on the type path doesn't block resolution.
                Assert.IsType<Gyroscope>(sensors["gyro"]);
                Assert.IsType<Orientation>(sensors["orient"]);
                Assert.True(sensors["rot"].Active);

                // The sensors can be read while the update thread adds more.
                phone.Send("{\"message\":\"availableSensors\",\"sensors\":[" + string.Join(",", Enumerable.Range(0, 300).Select(
                    i => "{\"type\":\"Movement.Gyroscope\",\"identifier\":\"g" + i + "\",\"active\":false}")) + "]}");
                // Spins until 304 sensors (the 4 above plus these 300) are present, failing after
                // 5000 ms; enumerating Sensors repeatedly while the update thread adds to it must
                // not throw.
                for (var watch = Stopwatch.StartNew(); phone.Device.Sensors.Count() < 304;)
                {
                    Assert.True(watch.ElapsedMilliseconds < 5000);
                }
            }
        }

        [Fact]
        public void StartsAndStopsASensorAndReadsItsValues()
        {
            using (var phone = new Phone())
            {
                phone.Send(Sensors);
                Phone.Wait(() => phone.Device.Sensors.Count() == 4);
                var acc = (Accelerometer)phone.Device.Sensors.Single(sensor => sensor.Identifier == "acc");
                var gyro = (Gyroscope)phone.Device.Sensors.Single(sensor => sensor.Identifier == "gyro");
                var orient = (Orientation)phone.Device.Sensors.Single(sensor => sensor.Identifier == "orient");
                var rot = (RotationVector)phone.Device.Sensors.Single(sensor => sensor.Identifier == "rot");

                acc.Activate();
                // startSensor carries a JSON array of identifiers, here holding only the one
                // sensor.
                Assert.Equal("[\"acc\"]", phone.Next("startSensor")["names"].ToString(Newtonsoft.Json.Formatting.None));
                Assert.True(acc.Active);
                acc.Deactivate();
                Assert.Equal("acc", (string)phone.Next("stopSensor")["names"][0]);
                Assert.False(acc.Active);

                // "nobody" matches no sensor and is expected to be ignored; the values differ per
                // sensor so a value routed to the wrong sensor would show up.
                phone.Udp("[{\"source\":\"nobody\",\"info\":{\"x\":7.5,\"y\":7.5,\"z\":7.5}},"
                    + "{\"source\":\"acc\",\"info\":{\"x\":1.5,\"y\":2.5,\"z\":9.81}},"
                    + "{\"source\":\"gyro\",\"info\":{\"x\":0.5,\"y\":0.25,\"z\":-0.5}},"
                    + "{\"source\":\"orient\",\"info\":{\"azimuth\":90.5,\"pitch\":1.5,\"roll\":-2.5,\"steer\":0.75}},"
                    + "{\"source\":\"rot\",\"info\":{\"x\":0.1,\"y\":0.2,\"z\":0.3}}]");
                // rot is last in the datagram, so once it reports movement the earlier entries are
                // taken to have been applied.
                Phone.Wait(() => rot.IsMoving);
                Assert.Equal(new[] { 1.5f, 2.5f, 9.81f }, new[] { acc.X, acc.Y, acc.Z });
                Assert.Equal(new[] { 0.5f, 0.25f, -0.5f }, new[] { gyro.X, gyro.Y, gyro.Z });
                Assert.Equal(new[] { 90.5f, 1.5f, -2.5f, 0.75f }, new[] { orient.Azimuth, orient.Pitch, orient.Roll, orient.Steer });
                Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, new[] { rot.X, rot.Y, rot.Z });
                Assert.True(acc.IsMoving && gyro.IsMoving && orient.IsMoving);
            }
        }

        [Fact]
        public void DisconnectsFromEitherSide()
        {
            using (var phone = new Phone())
            {
                int disconnected = 0;
                phone.Device.MobileDeviceDisconnected += (sender, args) => disconnected++;
                phone.Device.Disconnect();
                // Disconnect only sends a SYN; the device stays Active until the phone's ACK
                // arrives.
                Assert.Equal("SYN", (string)phone.Next("disconnect")["type"]);
                Assert.True(phone.Device.Active);
                phone.Send("{\"message\":\"disconnect\",\"type\":\"ACK\"}");
                Phone.Wait(() => disconnected == 1);
                Assert.False(phone.Device.Active);
                // After the ACK, the library closes the connection, so reading any further message
                // hits end of stream.
                Assert.Throws<EndOfStreamException>(() => phone.Next("anything"));
            }

            using (var phone = new Phone())
            {
                int disconnected = 0;
                phone.Device.MobileDeviceDisconnected += (sender, args) => disconnected++;
                // A SYN from the phone is answered with an ACK, and the device is ended without
                // waiting for anything more.
                phone.Send("{\"message\":\"disconnect\",\"type\":\"SYN\"}");
                Assert.Equal("ACK", (string)phone.Next("disconnect")["type"]);
                Phone.Wait(() => disconnected == 1);
                Assert.False(phone.Device.Active);
            }
        }

        [Fact]
        public void TakesTheCallersSensorsAndMessages()
        {
            // Barometer lacks the public (MobileDevice, string, bool) constructor that Thermometer
            // has, so registering it without a factory is refused; with a factory it is accepted.
            Assert.Throws<ArgumentException>(() => SensorBindings.RegisterSensor<Barometer>());
            SensorBindings.RegisterSensor<Thermometer>();
            SensorBindings.RegisterSensor<Barometer>((device, identifier, active) => new Barometer(device, identifier));
            // A second registration of the same sensor type is refused, as is a null factory.
            Assert.Throws<ArgumentException>(() => SensorBindings.RegisterSensor<Thermometer>());
            Assert.Throws<ArgumentException>(() => SensorBindings.RegisterSensor<Accelerometer>(null));
            using (var phone = new Phone())
            {
                phone.Send("{\"message\":\"availableSensors\",\"sensors\":["
                    + "{\"type\":\"Movement.Thermometer\",\"identifier\":\"temp\",\"active\":false},"
                    + "{\"type\":\"Movement.Barometer\",\"identifier\":\"baro\",\"active\":false}]}");
                Phone.Wait(() => phone.Device.Sensors.Count() == 2);
                Assert.IsType<Thermometer>(phone.Device.Sensors.Single(sensor => sensor.Identifier == "temp"));
                Assert.IsType<Barometer>(phone.Device.Sensors.Single(sensor => sensor.Identifier == "baro"));
            }

            ProtocolMessage.RegisterConverter("ping", fragment => new PingMessage());
            Assert.IsType<PingMessage>(ProtocolMessage.ParseMessage(new Dictionary<string, object> { { "message", "ping" } }));
            Assert.Throws<ArgumentException>(() => ProtocolMessage.RegisterConverter("ping", fragment => new PingMessage()));
            // A reserved name can't be reserved twice, can't be given a converter and can't be
            // parsed; "disconnect" is already taken, so registering a converter for it fails too.
            ProtocolMessage.ReserveMessage("pong");
            Assert.Throws<ArgumentException>(() => ProtocolMessage.ReserveMessage("pong"));
            Assert.Throws<ArgumentException>(() => ProtocolMessage.RegisterConverter("disconnect", fragment => new PingMessage()));
            Assert.Throws<ArgumentException>(() => ProtocolMessage.ParseMessage(new Dictionary<string, object> { { "message", "pong" } }));
        }

        [Fact]
        public void ParseMessageRefusesMalformedMessages()
        {
            // The fragments in order: no "message" key, a name that isn't a string, an unknown
            // name, startSensor without its names, disconnect with a type other than SYN or ACK,
            // and sensors given as strings instead of objects.
            var fragments = new[]
                {
                    new Dictionary<string, object> { { "name", "disconnect" } },
                    new Dictionary<string, object> { { "message", 5 } },
                    new Dictionary<string, object> { { "message", "noSuchMessage" } },
                    new Dictionary<string, object> { { "message", "startSensor" } },
                    new Dictionary<string, object> { { "message", "disconnect" }, { "type", "FIN" } },
                    new Dictionary<string, object> { { "message", "availableSensors" }, { "sensors", new List<object> { "acc" } } },
                };
            foreach (var fragment in fragments)
            {
                Assert.Throws<ArgumentException>(() => ProtocolMessage.ParseMessage(fragment));
            }
        }

        [Fact]
        public void JsonProtocolReadsObjectLinesAndWritesDataBeforeMessages()
        {
            Assert.Throws<ArgumentNullException>(() => new DefaultProtocolFactory().WithConnection(null));
            new MobileDeviceConnectionManager();
            var listener = new DefaultConnectionListener();
            listener.Activate();
            using (var phone = new TcpClient("127.0.0.1", 58008))
            {
                Phone.Wait(() => listener.ConnectionAvailable);
                IProtocol protocol = new DefaultProtocolFactory().WithConnection(listener.AcceptConnection());
                listener.Deactivate();
                Assert.False(listener.ConnectionAvailable);
                // Of these five lines, only the two JSON objects are expected to come back as
                // input. 1700000000000 is larger than Int32.MaxValue (2147483647), so it must come
                // back as a long; 1.5 is expected as a float and 2 as an int.
                byte[] lines = Encoding.UTF8.GetBytes("{not json\n[{\"a\":1}]\n42\n{\"t\":1700000000000}\n{\"source\":\"s\",\"f\":1.5,\"i\":2}\n");
                phone.GetStream().Write(lines, 0, lines.Length);
                var inputs = new List<IDictionary<string, object>>();
                // GetInputData returns and clears what has arrived, so results are gathered across
                // loop passes until both objects are in.
                Phone.Wait(() =>
                    {
                        protocol.ProcessData();
                        inputs.AddRange(protocol.GetInputData());
                        return inputs.Count > 1;
                    });
                Assert.Equal(1700000000000L, inputs[0]["t"]);
                var input = inputs[1];
                Assert.IsType<float>(input["f"]);
                Assert.IsType<int>(input["i"]);

                // The message is queued before the data, yet the expected output has the data
                // first. Each item is written as a one-element JSON array followed by CRLF.
                protocol.SendMessage(new PingMessage());
                protocol.SendData(new Dictionary<string, object> { { "destination", "led" } });
                protocol.ProcessData();
                var reader = new StreamReader(phone.GetStream());
                var expected = "[{\"destination\":\"led\"}]\r\n[{\"message\":\"ping\"}]\r\n";
                var buffer = new char[expected.Length];
                reader.ReadBlock(buffer, 0, buffer.Length);
                Assert.Equal(expected, new string(buffer));
                protocol.Shutdown();
            }
        }

        [Fact]
        public void AddsAndSubtractsPoints()
        {
            var a = new Point(1, 2);
            var b = new Point(4, -6);
            // (1,2)+(4,-6) is (5,-4) and (1,2)-(4,-6) is (-3,8); operators and methods must agree.
            Assert.True(a + b == new Point(5, -4) && a.Add(b) == new Point(5, -4));
            Assert.True(a - b == new Point(-3, 8) && a.Subtract(b) == new Point(-3, 8));
            Assert.False(a == b);
        }

        /// <summary>
        /// Has the public three-argument constructor that registration without a factory accepts.
        /// </summary>
        public class Thermometer : Movement
        {
            public Thermometer(MobileDevice mobileDevice, string identifier, bool isActive)
                : base(mobileDevice, identifier, isActive)
            {
            }
        }

        /// <summary>
        /// An internal two-argument constructor, so it can only be built through the factory passed
        /// to RegisterSensor.
        /// </summary>
        public class Barometer : Movement
        {
            internal Barometer(MobileDevice mobileDevice, string identifier)
                : base(mobileDevice, identifier, false)
            {
            }
        }

        private class PingMessage : ProtocolMessage
        {
            public PingMessage()
                : base("ping", true, true)
            {
            }

            /// <summary>
            /// The dictionary returned is what the protocol serializes; the test expects it to
            /// appear as [{"message":"ping"}].
            /// </summary>
            public override IDictionary<string, object> PackageMessage()
            {
                return new Dictionary<string, object> { { "message", "ping" } };
            }
        }
    }
}
