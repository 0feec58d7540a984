/*
 * Runs a JSON protocol over an IConnection: each TCP line holds one JSON value, and each UDP
 * datagram holds one JSON array of sensor readings. ProcessData drives the exchange. It drains
 * datagrams into the sensor queue, reads waiting lines into the input and message queues, and then
 * writes the queued data and messages, one JSON array line each. Callers fill the outgoing queues
 * with SendData and SendMessage and empty the incoming ones with the Get methods. Each queue is
 * locked on itself. ProcessJsonObject turns Json.NET tokens into plain dictionaries, lists and
 * scalars before anything is queued.
 */
namespace Evritix.Library
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.Contracts;
    using System.IO;
    using System.Linq;
    using System.Text;

    using Evritix.Library.Messages;
    using Evritix.Library.Protocol;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    #endregion

    using JsonConverter = Newtonsoft.Json.JsonConverter;

    internal class JsonProtocol : IProtocol, IDisposable
    {
        #region Fields

        /// <summary>
        /// These shared empty results are returned when a queue holds nothing, so an empty call
        /// allocates no list.
        /// </summary>
        private static readonly IEnumerable<IDictionary<string, object>> EmptyData =
            Enumerable.Empty<IDictionary<string, object>>();

        private static readonly IEnumerable<ProtocolMessage> EmptyMessages = Enumerable.Empty<ProtocolMessage>();

        private readonly IConnection connection;

        /// <summary>
        /// UTF-8 reader over the TCP stream. It can buffer more than one line ahead, and the read
        /// loop in ProcessIncomingData has to allow for that.
        /// </summary>
        private readonly StreamReader inStream;

        /// <summary>
        /// Parsed protocol messages, waiting for GetProtocolMessages.
        /// </summary>
        private readonly List<ProtocolMessage> incomingMessages;

        /// <summary>
        /// Dictionaries from TCP lines that have no string message field, waiting for GetInputData.
        /// </summary>
        private readonly List<IDictionary<string, object>> inputData;

        private readonly JsonConverter[] jsonConverters;

        private readonly JsonSerializerSettings jsonSerialiseSettings;

        /// <summary>
        /// Messages queued by SendMessage; the next ProcessOutgoingData writes them.
        /// </summary>
        private readonly List<ProtocolMessage> outgoingMessages;

        /// <summary>
        /// Dictionaries queued by SendData; the next ProcessOutgoingData writes them.
        /// </summary>
        private readonly List<IDictionary<string, object>> outputData;

        /// <summary>
        /// Dictionaries taken from UDP sensor datagrams, waiting for GetSensorData.
        /// </summary>
        private readonly List<IDictionary<string, object>> sensorData;

        #endregion

        #region Constructors and Destructors

        internal JsonProtocol(IConnection connection)
        {
            // Code Contracts /////////////////////////////////////////////////
            Contract.Requires<ArgumentNullException>(connection != null);
            ///////////////////////////////////////////////////////////////////

            this.incomingMessages = new List<ProtocolMessage>();
            this.inputData = new List<IDictionary<string, object>>();
            this.jsonConverters = new JsonConverter[] { new DictDeserialiser() };
            // With date parsing off, date-like strings stay String tokens, and ProcessJsonObject
            // returns them as strings. A Date token would fall to its default case and become
            // null.
            this.jsonSerialiseSettings = new JsonSerializerSettings
                {
                    DateParseHandling = DateParseHandling.None, 
                    NullValueHandling = NullValueHandling.Ignore
                };
            this.outgoingMessages = new List<ProtocolMessage>();
            this.outputData = new List<IDictionary<string, object>>();
            this.sensorData = new List<IDictionary<string, object>>();

            this.connection = connection;
            this.inStream = new StreamReader(connection.IncomingStream, Encoding.UTF8);
        }

        #endregion

        #region Public Methods

        public void Dispose()
        {
            // Disposing the reader also closes the TCP stream it reads from.
            this.inStream.Dispose();
        }

        public IEnumerable<IDictionary<string, object>> GetInputData()
        {
            if (this.inputData.Count == 0)
            {
                return EmptyData;
            }

            lock (this.inputData)
            {
                // The copy is taken and the queue emptied in one locked step, so each queued item
                // goes to exactly one caller.
                return this.inputData.ReturnAndClear();
            }
        }

        public IEnumerable<ProtocolMessage> GetProtocolMessages()
        {
            if (this.incomingMessages.Count == 0)
            {
                return EmptyMessages;
            }

            lock (this.incomingMessages)
            {
                return this.incomingMessages.ReturnAndClear();
            }
        }

        public IEnumerable<IDictionary<string, object>> GetSensorData()
        {
            if (this.sensorData.Count == 0)
            {
                return EmptyData;
            }

            lock (this.sensorData)
            {
                return this.sensorData.ReturnAndClear();
            }
        }

        /// <summary>
        /// Nothing is read or written except through this method, so its owner must call it again
        /// and again. Incoming data is handled before outgoing data.
        /// </summary>
        public void ProcessData()
        {
            this.ProcessIncomingData();
            this.ProcessOutgoingData();
        }

        /// <summary>
        /// Adds under the same lock as the other overload.
        /// </summary>
        public void SendData(IDictionary<string, object> data)
        {
            // Code Contracts /////////////////////////////////////////////////
            Contract.Requires<ArgumentNullException>(data != null);
            ///////////////////////////////////////////////////////////////////

            lock (this.outputData)
            {
                this.outputData.Add(data);
            }
        }
        
        public void SendData(IEnumerable<IDictionary<string, object>> data)
        {
            // Code Contracts /////////////////////////////////////////////////
            Contract.Requires<ArgumentNullException>(data != null);
            // ForAll rejects a sequence that contains any null dictionary, before anything is
            // added.
            Contract.Requires<ArgumentException>(Contract.ForAll(data, d => d != null));
            ///////////////////////////////////////////////////////////////////

            lock (this.outputData)
            {
                this.outputData.AddRange(data);
            }
        }

        public void SendMessage(ProtocolMessage message)
        {
            lock (this.outgoingMessages)
            {
                this.outgoingMessages.Add(message);
            }
        }

        public void Shutdown()
        {
            this.connection.Close();
            this.inStream.Close();
        }
        #endregion

        #region Methods

        private void ProcessIncomingData()
        {
            // UDP packets are drained on every call, even when no TCP line is waiting.
            this.ProcessSensorData();

            var incomingData = new List<IDictionary<string, object>>();
            // Loops while bytes sit on the socket or lines read with them wait in the reader, so
            // a line still on its way is read by a blocking ReadLine. A null line means the peer
            // closed.
            var lineRead = false;
            while (this.connection.StreamDataAvailable || (lineRead && this.inStream.Peek() >= 0))
            {
                try
                {
                    // Example: two lines arrive in one segment. The first ReadLine buffers both,
                    // and StreamDataAvailable turns false. Peek still sees the second line, so the
                    // next pass reads it.
                    lineRead = true;
                    var streamData = this.inStream.ReadLine();
                    if (streamData == null)
                    {
                        break;
                    }

                    Logger.LogTrace("IN: " + streamData);

                    // Only a JSON object becomes an entry. An array, a scalar or a null line
                    // converts to something that is not a dictionary and is dropped without
                    // logging.
                    var entry =
                        ProcessJsonObject(JsonConvert.DeserializeObject(streamData, this.jsonSerialiseSettings) as JToken) as
                        IDictionary<string, object>;
                    if (entry != null)
                    {
                        incomingData.Add(entry);
                    }
                }
                catch (IOException ioe)
                {
                    // Each error is logged and the loop moves on to the next line, so one
                    // malformed line does not stop the rest from being read.
                    Logger.LogError("ProcessInputData.IOException: " + ioe.Message);
                }
                catch (JsonReaderException jre)
                {
                    Logger.LogError("ProcessInputData.JsonReaderException: " + jre.Message);
                }
                catch (JsonSerializationException jse)
                {
                    Logger.LogError("ProcessInputData.JsonSerializationException: " + jse.Message);
                }
            }

            foreach (IDictionary<string, object> d in incomingData)
            {
                // Objects with a string message field are protocol messages. Everything else goes
                // to the input queue, including an object whose message field is a number.
                if (d.ContainsKey("message") && d["message"] is string)
                {
                    try
                    {
                        lock (this.incomingMessages)
                        {
                            // A message that ParseMessage rejects with ArgumentException is logged
                            // and dropped. It does not go to the input queue.
                            this.incomingMessages.Add(ProtocolMessage.ParseMessage(d));
                        }
                    }
                    catch (ArgumentException)
                    {
                        Logger.LogError(
                            "JSONProtocol.ProcessIncomingData: Error while parsing a protocol message.");
                    }
                }
                else
                {
                    lock (this.inputData)
                    {
                        this.inputData.Add(d);
                    }
                }
            }
        }

        private void ProcessOutgoingData()
        {
            // Everything queued since the last call goes out as one JSON array on one line ending
            // in CRLF; for example, two dictionaries become [{...},{...}] and then \r\n.
            if (this.outputData.Count > 0)
            {
                try
                {
                    lock (this.outputData)
                    {
                        string data = JsonConvert.SerializeObject(this.outputData) + "\r\n";
                        // The queue is cleared inside the same lock, so data that SendData adds
                        // during the write waits for the next call and is not sent twice.
                        this.outputData.Clear();

                        Logger.LogTrace("OUT: " + data);
                        StreamHelpers.Write(this.connection.OutgoingStream, Encoding.UTF8.GetBytes(data));
                    }
                }
                catch (JsonSerializationException jse)
                {
                    Logger.LogError("ProcessOutgoingData.JsonSerializationException: " + jse.Message);
                }
            }

            // Messages go out on their own line after the data line. Each is converted by
            // PackageMessage, and the results are serialized as one array.
            if (this.outgoingMessages.Count > 0)
            {
                try
                {
                    lock (this.outgoingMessages)
                    {
                        string message =
                            JsonConvert.SerializeObject(this.outgoingMessages.Select(m => m.PackageMessage())) + "\r\n";
                        this.outgoingMessages.Clear();

                        Logger.LogTrace("OUT: " + message);
                        StreamHelpers.Write(this.connection.OutgoingStream, Encoding.UTF8.GetBytes(message));
                    }

                }
                catch (JsonSerializationException jse)
                {
                    Logger.LogError("ProcessOutgoingData.JsonSerializationException: " + jse.Message);
                }
            }
        }

        private void ProcessSensorData()
        {
            foreach (byte[] packetData in this.connection.Packets)
            {
                string packet;
                try
                {
                    // Each datagram has to hold one complete JSON array. An empty array, an object
                    // or a scalar gives no readings and is skipped.
                    packet = Encoding.UTF8.GetString(packetData);
                    IList<object> rawData =
                        ProcessJsonObject(JsonConvert.DeserializeObject(packet, this.jsonSerialiseSettings) as JToken) as
                        IList<object>;

                    if (rawData == null || rawData.Count == 0)
                    {
                        continue;
                    }

                    lock (this.sensorData)
                    {
                        // Elements that are not objects, such as bare numbers in the array, are
                        // filtered out; the rest of the packet is still kept.
                        this.sensorData.AddRange(
                            rawData.Select(val => val as IDictionary<string, object>).Where(val => val != null));
                    }
                }
                catch (JsonSerializationException jse)
                {
                    Logger.LogError("ProcessSensorData.JsonSerializationException: " + jse.Message);
                }
                catch (JsonReaderException jre)
                {
                    Logger.LogError("ProcessSensorData.JsonReaderException: " + jre.Message);
                }
            }
        }

        /// <summary>
        /// Turns Json.NET tokens into plain objects: objects become dictionaries, arrays lists,
        /// numbers float or int (long beyond the int range). Null and other token types become
        /// null.
        /// </summary>
        private static object ProcessJsonObject(JToken token)
        {
            if (token == null)
            {
                return null;
            }

            switch (token.Type)
            {
                case JTokenType.Object:
                    // Each property value is converted recursively, so nested objects become
                    // nested dictionaries.
                    IDictionary<string, JToken> jsonDictionary = token as IDictionary<string, JToken>;
                    var processedJson = jsonDictionary.ToDictionary(
                        tokenPair => tokenPair.Key, 
                        tokenPair => ProcessJsonObject(tokenPair.Value));

                    return processedJson as IDictionary<string, object>;
                case JTokenType.Array:
                    IList<JToken> jsonSequence = token as IList<JToken>;

                    // Array elements are converted recursively, and the result is a List of
                    // object.
                    return jsonSequence.Select(ProcessJsonObject).ToList();
                case JTokenType.Boolean:
                    return token.ToObject<bool>();
                case JTokenType.Float:
                    // Fractional numbers are narrowed to single precision. For example, 0.1 is
                    // stored as the float nearest to 0.1, which drops digits a double would keep.
                    return token.ToObject<float>();
                case JTokenType.Integer:
                    // Integers beyond the int range stay the long or BigInteger they were read as.
                    object integer = ((JValue)token).Value;
                    // Example: 42 is read as a long and returned as the int 42. 3000000000 is
                    // outside the int range and stays a long.
                    return integer is long && (long)integer >= int.MinValue && (long)integer <= int.MaxValue
                        ? (object)(int)(long)integer
                        : integer;
                case JTokenType.String:
                    return token.ToObject<string>();
                default:
                    return null;
            }
        }

        #endregion
    }
}
