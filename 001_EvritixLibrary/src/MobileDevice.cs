using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using Evritix.Library.Messages;
using Evritix.Library.Protocol;
using Evritix.Library.Sensors;
using Evritix.Library.Utility;
using Newtonsoft.Json;

namespace Evritix.Library
{
	// How to document attached events:
	// http://msdn.microsoft.com/en-us/library/aa363824(v=vs.85).aspx
    /// <summary>
    /// Represents a single connected MobileDevice
    /// </summary>
    // only place this class instantiates is the MobileDeviceConnectionManager, it will always be used in tandem with a protocol	
    public class MobileDevice
    {
        /// <summary>
        /// Components are keyed by identifier; components that share an identifier across these
        /// three tables also share one communications object.
        /// </summary>
        private readonly Dictionary<string, Tuple<IInput, MobileDeviceCommunications>> availableInputs = new Dictionary<string, Tuple<IInput, MobileDeviceCommunications>>();

        private readonly Dictionary<string, Tuple<IOutput, MobileDeviceCommunications>> availableOutputs = new Dictionary<string, Tuple<IOutput, MobileDeviceCommunications>>();

        private readonly Dictionary<string, Tuple<ISensor, MobileDeviceCommunications>> availableSensors = new Dictionary<string, Tuple<ISensor, MobileDeviceCommunications>>();

        /// <summary>
        /// Guards the three tables, which the update thread and the caller's threads share.
        /// </summary>
        private readonly object componentsLock = new object();

        private readonly IProtocol protocol;

        private readonly Thread updateThread;

        public event EventHandler<MobileDeviceEventArgs> MobileDeviceDisconnected;

        private bool active;

        /// <summary>
        /// Only subclasses can construct a device; the update thread starts before the sensor
        /// request, so the reply can be read once it arrives.
        /// </summary>
        protected MobileDevice(IConnection connection, IProtocolFactory protocolFactory)
        {

            Logger.LogTrace("IConnection is a " + connection.GetType());
            protocol = protocolFactory.WithConnection(connection);
            Logger.LogTrace("IProtocol is a " + protocol.GetType());
            active = true;
            updateThread = new Thread(UpdateLoop);
            // The update loop runs on its own thread until Active becomes false, which only the
            // finalising disconnect does.
            updateThread.Start();
            GetAvailableSensors();
        }

        /// <summary>
        /// Gets a value indicating whether the device is still connected.
        /// </summary>
        public bool Active { get { return active; } private set { active = value; } }

        /// <summary>
        /// Gets a collection of exposed inputs.
        /// </summary>
        public IEnumerable<IInput> Inputs
        {
            // A copy taken under the lock, so another thread may add or remove components while
            // it is enumerated.
            get { lock (componentsLock) { return availableInputs.Values.Select(val => val.Item1).ToList(); } }
        }

        /// <summary>
        /// Gets a collection of exposed outputs.
        /// </summary>
        public IEnumerable<IOutput> Outputs
        {
            get { lock (componentsLock) { return availableOutputs.Values.Select(val => val.Item1).ToList(); } }
        }

        /// <summary>
        /// Gets a collection of exposed sensors.
        /// </summary>
        public IEnumerable<ISensor> Sensors
        {
            get { lock (componentsLock) { return availableSensors.Values.Select(val => val.Item1).ToList(); } }
        }

        /// <summary>
        /// Disconnects from the mobile device.
        /// </summary>
        public void Disconnect()
        {
            Disconnect(false);
        }

        /// <summary>
        /// With finalise false, a disconnect request is only sent and the device stays active until
        /// the reply arrives; with true, the loop is stopped and the protocol shut down.
        /// </summary>
        private void Disconnect(bool finalise)
        {
            if (finalise)
            {
                // Clearing Active first makes the update loop leave after its current pass.
                Active = false;
                // Processing once more before shutdown sends anything still queued, such as the
                // acknowledgement queued just before this call.
                protocol.ProcessData();
                protocol.Shutdown();
                if (MobileDeviceDisconnected != null)
                {
                    MobileDeviceDisconnected(this, new MobileDeviceEventArgs(this));
                }
            }
            else
            {
                SendMessage(new DisconnectMessage(true));
            }
        }

        /// <summary>
        /// Send message to the mobile device.
        /// </summary>
        /// <param name="message">The message to be sent over the underlying protocol.</param>
        protected internal void SendMessage(ProtocolMessage message)
        {
            protocol.SendMessage(message);
        }

        /// <summary>
        /// Send output data to the mobile device.
        /// </summary>
        /// <param name="identifier">The destination for the data.</param>
        /// <param name="data">Raw data to be sent to the output.</param>
        protected internal void SendOutput(string identifier, IDictionary<string, object> data)
        {
            // Example: identifier "led1" with data {"on": true} goes out as {"destination":
            // "led1", "info": {"on": true}}.
            protocol.SendData(new Dictionary<string, object> { {"destination", identifier}, {"info", data}});
        }

        /// <summary>
        /// Registers a component and lets it share the communications object of any component of
        /// another kind already using the same identifier.
        /// </summary>
        private void AddComponent<TDict, T>(TDict dictionary, T component, string identifier) where TDict : Dictionary<string, Tuple<T, MobileDeviceCommunications>> where T : class
        {
            Contract.Requires<ArgumentNullException>(component != null);
            Contract.Requires<ArgumentNullException>(!string.IsNullOrWhiteSpace(identifier));

            bool inputExists = availableInputs.ContainsKey(identifier);
            bool outputExists = availableOutputs.ContainsKey(identifier);
            bool sensorExists = availableSensors.ContainsKey(identifier);

            // Only one pair or one grouping
            if ((inputExists ^ outputExists) || (outputExists ^ sensorExists) || (sensorExists ^ inputExists) || (inputExists && outputExists && sensorExists))
            {
                Contract.Assume(!inputExists || availableInputs[identifier].Item2 != null);
                Contract.Assume(!outputExists || availableOutputs[identifier].Item2 != null);
                Contract.Assume(!sensorExists || availableSensors[identifier].Item2 != null);

                // Only pair or grouping of this type
                if ((inputExists && availableInputs[identifier].Item1 != component) || (outputExists && availableOutputs[identifier].Item1 != component) || (sensorExists && availableSensors[identifier].Item1 != component))
                {
                    throw new ArgumentException(
                        "An aready registered component is already using the identifier \"" + identifier + "\"");
                }

                // Borrow the existing communications object from whichever table already holds the
                // identifier.
                if (inputExists && typeof(T) != typeof(IInput))
                {
                    dictionary.Add(identifier, new Tuple<T, MobileDeviceCommunications>(component, availableInputs[identifier].Item2));
                }
                else if (outputExists && typeof(T) != typeof(IOutput))
                {
                    dictionary.Add(identifier, new Tuple<T, MobileDeviceCommunications>(component, availableOutputs[identifier].Item2));
                }
                else if (sensorExists && typeof(T) != typeof(ISensor))
                {
                    dictionary.Add(identifier, new Tuple<T, MobileDeviceCommunications>(component, availableSensors[identifier].Item2));
                }
            }
            else
            {
                // A new identifier gets a new communications object.
                dictionary.Add(identifier, new Tuple<T, MobileDeviceCommunications>(component, GetCommunicationsObject()));
            }
        }

        /// <summary>
        /// Process the sensor to be ready for processing incoming data and pass through any calls for information to be sent.
        /// </summary>
        /// <param name="sensor">The sensor to be added.</param>
        protected void AddSensor(ISensor sensor)
        {
            
            lock (componentsLock)
            {
                AddComponent(availableSensors, sensor, sensor.Identifier);
                // The lookup comes after AddComponent, so the sensor gets the communications object
                // chosen there, whether new or shared.
                sensor.SetCommunications(availableSensors[sensor.Identifier].Item2);
            }
        }

        /// <summary>
        /// Process the input to be ready for processing incoming data.
        /// </summary>
        /// <param name="input">The input to be added.</param>
        protected void AddInput(IInput input)
        {
            lock (componentsLock)
            {
                AddComponent(availableInputs, input, input.Identifier);
                input.SetCommunications(availableInputs[input.Identifier].Item2);
            }
        }

        /// <summary>
        /// Adds an output to the current mobile device connection manager.
        /// </summary>
        /// <param name="output">The output to be added.</param>
        protected void AddOutput(IOutput output)
        {
            lock (componentsLock)
            {
                AddComponent(availableOutputs, output, output.Identifier);
                output.SetCommunications(availableOutputs[output.Identifier].Item2);
            }
        }

        /// <summary>
        /// Removes a specified input from the device.
        /// </summary>
        /// <param name="identifier">The input identifier to be removed.</param>
        protected void RemoveInput(string identifier)
        {
            Contract.Requires<ArgumentNullException>(identifier != null);

            lock (componentsLock)
            {
                if (!availableInputs.ContainsKey(identifier))
                {
                    throw new ArgumentException("Not a valid input of the device.");
                }
                // The shared communications object is disabled only when no output or sensor still
                // uses this identifier.
                if (!availableOutputs.ContainsKey(identifier) && !availableSensors.ContainsKey(identifier))
                {
                    availableInputs[identifier].Item2.Disable();
                }
                availableInputs.Remove(identifier);
            }
        }

        /// <summary>
        /// Removes a specified output from the device.
        /// </summary>
        /// <param name="identifier">The output identifier to be removed.</param>
        protected void RemoveOutput(string identifier)
        {
            Contract.Requires<ArgumentNullException>(identifier != null);

            lock (componentsLock)
            {
                if (!availableOutputs.ContainsKey(identifier))
                {
                    throw new ArgumentException("Not a valid output of the device.");
                }
                // Disable only when no input or sensor still shares this identifier.
                if (!availableInputs.ContainsKey(identifier) && !availableSensors.ContainsKey(identifier))
                {
                    availableOutputs[identifier].Item2.Disable();
                }
                availableOutputs.Remove(identifier);
            }
        }

        /// <summary>
        /// Removes a specified sensor from the device.
        /// </summary>
        /// <param name="identifier">The sensor identifier to be removed.</param>
        protected void RemoveSensor(string identifier)
        {
            Contract.Requires<ArgumentNullException>(identifier != null);

            lock (componentsLock)
            {
                if (!availableSensors.ContainsKey(identifier))
                {
                    throw new ArgumentException("Not a valid sensor of the device.");
                }
                Tuple<ISensor, MobileDeviceCommunications> sensorPair = availableSensors[identifier];
                // An active sensor is stopped before it is removed, so the device stops sending data
                // for it.
                if (sensorPair.Item1.Active)
                {
                    sensorPair.Item1.Deactivate();
                }
                // Disable only when no input or output still shares this identifier.
                if (!availableInputs.ContainsKey(identifier) && !availableOutputs.ContainsKey(identifier))
                {
                    sensorPair.Item2.Disable();
                }
                availableSensors.Remove(identifier);
            }
        }

        /// <summary>
        /// Gets a list of available sensors.
        /// </summary>
        protected void GetAvailableSensors()
        {
            this.SendMessage(new GetSensorsMessage());
        }

        private void DispatchInputUpdate(IDictionary<string, object> inputData)
        {
            Contract.Requires<ArgumentNullException>(inputData != null);
            Contract.Requires<ArgumentException>(inputData.ContainsKey("source") && inputData["source"] is string);
            // Data naming an unknown source is dropped without any error. The lock is not held
            // while the input's handlers run.
            Tuple<IInput, MobileDeviceCommunications> input;
            lock (componentsLock)
            {
                availableInputs.TryGetValue(inputData["source"] as string, out input);
            }
            if (input != null)
            {
                input.Item2.ReceiveInput(inputData);
            }
        }

        private void DispatchSensorUpdate(IDictionary<string, object> sensorData)
        {
            Contract.Requires<ArgumentNullException>(sensorData != null);
            Contract.Requires<ArgumentException>(sensorData.ContainsKey("source") && sensorData["source"] is string);
            Tuple<ISensor, MobileDeviceCommunications> sensor;
            lock (componentsLock)
            {
                availableSensors.TryGetValue(sensorData["source"] as string, out sensor);
            }
            if (sensor != null)
            {
                sensor.Item2.ReceiveInput(sensorData);
            }
        }

        // Some protocols may not accept the same messages - no reason to complicate further - switch statements can get a bit ugly
        // but should ultimately be fine - better than GoTo
        protected virtual void HandleProtocolMessage(ProtocolMessage message)
        {
            // Each sensor entry must hold a string "type" and "identifier" and a boxed bool
            // "active"; an entry that does not is logged and skipped.
            if (message is AvailableSensorsMessage)
            {
                AvailableSensorsMessage asMessage = (AvailableSensorsMessage)message;
                foreach (IDictionary<string, object> sensor in asMessage.Sensors)
                {
                    if (!Verify.DictionaryContains<string>(sensor, "type", "identifier") || !Verify.DictionaryContains<bool>(sensor, "active"))
                    {
                        Logger.LogWarn("AvailableSensorsMessage: Malformed sensor entry skipped.");
                        continue;
                    }
                    try
                    {
                        AddSensor(SensorBindings.GetSensor(sensor["type"] as string, this, sensor["identifier"] as string, (bool)sensor["active"]));
                    }
                    catch (ArgumentException)
                    {
                        // Sensor types that cannot be resolved are logged and skipped, so the
                        // other sensors in the same message are still added.
                        Logger.LogWarn("AvailableSensorsMessage: Sensor type " + sensor["type"] + " could not be resolved.");
                    }
                }


            }
            else if (message is DisconnectMessage)
            {
                DisconnectMessage dcMessage = (DisconnectMessage)message;
                // A request from the device is answered before disconnecting; a reply to our own
                // request only finalises.
                if (dcMessage.IsSyn)
                {
                    // Respond with an ack
                    SendMessage(new DisconnectMessage(false));
                }
                // Synack/Ack both cause a disconnect
                Disconnect(true);
            }
        }

        /// <summary>
        /// This loop spins without any wait between passes, so it keeps a core busy while the
        /// device is active.
        /// </summary>
        private void UpdateLoop()
        {
            Logger.LogInfo("Update loop started");
            while (Active)
            {
                protocol.ProcessData();
                // Control messages are handled before input and sensor data in each pass, so
                // components added by a message can receive data read in the same pass.
                foreach (ProtocolMessage message in protocol.GetProtocolMessages())
                {
                    HandleProtocolMessage(message);
                }
                foreach (IDictionary<string, Object> inputData in protocol.GetInputData())
                {
                    DispatchInputUpdate(inputData);
                }
                foreach (IDictionary<string, Object> sensorData in protocol.GetSensorData())
                {
                    DispatchSensorUpdate(sensorData);
                }
            }
            
        }

        /// <summary>
        /// Build and return a suitable communications object for the mobile device.
        /// </summary>
        /// <returns>Communications object.</returns>
        protected MobileDeviceCommunications GetCommunicationsObject()
        {
            return new MobileDeviceCommunications(this);
        }
    }
}
