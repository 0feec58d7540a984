/*
 * Sensor classes that mirror readings pushed from a mobile device. Movement holds the identifier,
 * device and Active flag shared by the motion sensors. When SetCommunications is called,
 * Accelerometer, Gyroscope, Orientation and RotationVector each subscribe their private Update to
 * OnDataReceived. Update copies the new values and sets IsMoving when any of them changed.
 * Location has the same shape but subscribes to nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using Evritix.Library.Protocol;
using Evritix.Library.Messages;
using Evritix.Library.Utility;

namespace Evritix.Library.Sensors
{
	public class Movement : ISensor
	{
		private readonly string identifier;
		private readonly MobileDevice mobileDevice;
		protected MobileDeviceCommunications Communications { get; set; }

		/// <summary>
		/// The Update methods here only ever set this to true; a subclass can clear it through the
		/// protected setter.
		/// </summary>
		public bool IsMoving { get; protected set; }

		public string Identifier { get { return identifier; } }

		public MobileDevice MobileDevice { get { return mobileDevice; } }

		public bool Active { get; protected set; }

		protected Movement(MobileDevice mobileDevice, string identifier, bool isActive)
		{
			this.mobileDevice = mobileDevice;
			this.identifier = identifier;
			Active = isActive;
		}

		public void Activate()
		{
			// Active changes only after the helper returns, so if the helper throws, the flag
			// keeps its old value.
			SensorHelper.ActivateSensor(this, mobileDevice);
			Active = true;
		}

		public void Deactivate()
		{
			SensorHelper.DeactivateSensor(this, mobileDevice);
			Active = false;
		}

		/// <summary>
		/// Virtual so that motion subclasses can subscribe after the base has stored the object.
		/// Each call adds another handler, and no handler is removed from an earlier communications
		/// object.
		/// </summary>
		public virtual void SetCommunications(MobileDeviceCommunications communications)
		{
			Communications = communications;
		}
	}

	public class Accelerometer : Movement, ISensor
	{
		public float X { get; private set; }
		public float Y { get; private set; }
		public float Z { get; private set; }

		protected internal Accelerometer(MobileDevice md, string identifier, bool active)
			: base(md, identifier, active)
		{
		}

		private void Update(IDictionary<string, object> data)
		{
			// Preconditions: data must hold an "info" entry whose x, y and z pass
			// Verify.DictionaryContains<float>.
			Contract.Requires<ArgumentNullException>(data != null);
			Contract.Requires<ArgumentException>(data.ContainsKey("info"));
			Contract.Requires<ArgumentException>(Verify.DictionaryContains<float>(data["info"], "x", "y", "z"));

			var info = data["info"] as IDictionary<string, object>;
			// Unboxing to float succeeds only for a boxed float. A boxed double or int throws
			// InvalidCastException, which this class does not catch.
			var newX = (float)info["x"];
			var newY = (float)info["y"];
			var newZ = (float)info["z"];
			// Example: a previous reading of (0, 0, 0) and a new one of (0, 0, 9.8) differ in Z,
			// so IsMoving becomes true. An identical reading leaves it unchanged.
			if (newX != X || newY != Y || newZ != Z)
			{
				IsMoving = true;
			}

			X = newX;
			Y = newY;
			Z = newZ;
		}

		public override void SetCommunications(MobileDeviceCommunications communications)
		{
			base.SetCommunications(communications);
			// The lambda forwards only args.Data and ignores the sender, so every input raised by
			// this communications object reaches Update.
			Communications.OnDataReceived += ((sender, args) => Update(args.Data));
		}
	}

	public class Gyroscope : Movement, ISensor
	{
		public float X { get; private set; }
		public float Y { get; private set; }
		public float Z { get; private set; }

		protected internal Gyroscope(MobileDevice md, string identifier, bool active)
			: base(md, identifier, active)
		{
		}

		/// <summary>
		/// Same rules as in Accelerometer: x, y and z must be boxed floats, and a change in any
		/// component sets IsMoving.
		/// </summary>
		private void Update(IDictionary<string, object> data)
		{
			Contract.Requires<ArgumentNullException>(data != null);
			Contract.Requires<ArgumentException>(data.ContainsKey("info"));
			Contract.Requires<ArgumentException>(Verify.DictionaryContains<float>(data["info"], "x", "y", "z"));

			var info = data["info"] as IDictionary<string, object>;
			var newX = (float)info["x"];
			var newY = (float)info["y"];
			var newZ = (float)info["z"];
			if (newX != X || newY != Y || newZ != Z)
			{
				IsMoving = true;
			}

			X = newX;
			Y = newY;
			Z = newZ;
		}

		public override void SetCommunications(MobileDeviceCommunications communications)
		{
			base.SetCommunications(communications);
			Communications.OnDataReceived += ((sender, args) => Update(args.Data));
		}
	}

	/// <summary>
	/// Not a Movement. SetCommunications only stores the object and subscribes to nothing, so
	/// Longtitude and Latitude change only through a subclass's protected setters.
	/// </summary>
	public class Location : ISensor
	{
		private readonly string identifier;
		private readonly MobileDevice mobileDevice;
		public string Identifier { get { return identifier; } }
		public MobileDevice MobileDevice { get { return mobileDevice; } }
		public bool Active { get; private set; }
		public MobileDeviceCommunications Communications { get; private set; }
		public float Longtitude { get; protected set; }
		public float Latitude { get; protected set; }


		protected Location(MobileDevice mobileDevice, string identifier, bool isActive)
		{
			this.mobileDevice = mobileDevice;
			this.identifier = identifier;
			Active = isActive;
		}

		public void Activate()
		{
			SensorHelper.ActivateSensor(this, this.MobileDevice);
			Active = true;
		}

		public void Deactivate()
		{
			SensorHelper.DeactivateSensor(this, this.MobileDevice);
			Active = false;
		}

		public void SetCommunications(MobileDeviceCommunications communications)
		{
			Communications = communications;
		}
	}

	public class Orientation : Movement, ISensor
	{
		public float Azimuth { get; private set; }
		public float Pitch { get; private set; }
		public float Roll { get; private set; }
		public float Steer { get; private set; }

		protected internal Orientation(MobileDevice md, string identifier, bool active)
			: base(md, identifier, active)
		{
		}

		private void Update(IDictionary<string, object> data)
		{
			// Assert pre-conditions
			Contract.Requires<ArgumentNullException>(data != null);
			Contract.Requires<ArgumentException>(data.ContainsKey("info"));
			// All four values must be present, and steer must also pass Verify.ValueInRange
			// between -1 and 1. This check casts steer before the body does.
			Contract.Requires<ArgumentException>(Verify.DictionaryContains<float>(data["info"], "azimuth", "pitch", "roll", "steer"));
			Contract.Requires<ArgumentException>(Verify.ValueInRange(-1.0f, 1.0f, (float)(data["info"] as IDictionary<string, object>)["steer"]));

            var info = data["info"] as IDictionary<string, object>;
            var newAzimuth = (float)info["azimuth"];
            var newPitch = (float)info["pitch"];
            var newRoll = (float)info["roll"];
            var newSteer = (float)info["steer"];
			// A change in any of the four values, steer included, marks the sensor as moving.
			if (newAzimuth != Azimuth || newPitch != Pitch || newRoll != Roll || newSteer != Steer)
			{
				IsMoving = true;
			}

			Azimuth = newAzimuth;
			Pitch = newPitch;
			Roll = newRoll;
			Steer = newSteer;
		}

		public override void SetCommunications(MobileDeviceCommunications communications)
		{
			base.SetCommunications(communications);
			Communications.OnDataReceived += ((sender, args) => Update(args.Data));
		}
	}

	public class RotationVector : Movement, ISensor
	{
		protected internal RotationVector(MobileDevice mobileDevice, string identifier, bool active)
			: base(mobileDevice, identifier, active)
		{
		}

		public float X { get; private set; }
		public float Y { get; private set; }
		public float Z { get; private set; }

		private void Update(IDictionary<string, object> data)
		{
			Contract.Requires<ArgumentNullException>(data != null);
			Contract.Requires<ArgumentException>(data.ContainsKey("info"));
			Contract.Requires<ArgumentException>(Verify.DictionaryContains<float>(data["info"], "x", "y", "z"));

            // Casts to the concrete Dictionary type, unlike the other sensors. If info is another
            // IDictionary implementation, it becomes null and the indexer throws
            // NullReferenceException, which the catch below does not handle.
            var info = data["info"] as Dictionary<string, object>;
            try
            {
                var newX = (float)info["x"];
                var newY = (float)info["y"];
                var newZ = (float)info["z"];
                if (newX != X || newY != Y || newZ != Z)
                {
                    IsMoving = true;
                }

                X = newX;
                Y = newY;
                Z = newZ;
            }
			catch (InvalidCastException)
			{	// Sometimes we're receiving an invalid stream of data.
				// On a bad cast, the previous X, Y and Z are kept and IsMoving is unchanged,
				// because the values are assigned only after all three casts succeed.
				Logger.LogWarn("Movement.RotationVector: Invalid data received.");
				return;
			}
		}

		public override void SetCommunications(MobileDeviceCommunications communications)
		{
			base.SetCommunications(communications);
			Communications.OnDataReceived += ((obj, data) => Update(data.Data));
		}
	}
}
