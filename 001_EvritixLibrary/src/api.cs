using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Ninject;
using System.Diagnostics.Contracts;
using Evritix.Library.Protocol;
using Evritix.Library.Sensors;
using Evritix.Library.Messages;

namespace Evritix.Library
{
	/// <summary>
	/// Class containing methods relating to dependency injection.
	/// </summary>
	public static class Bindings
	{
		/// <summary>
		/// Bind&lt;TBind,TTo&gt; does not touch the container directly; it queues a deferred
		/// registration that Load replays on this one module instance.
		/// </summary>
		private static readonly BindingsObject Singleton = new BindingsObject();
		/// <summary>
		/// Keyed by the service type, so a later Bind for the same type replaces the earlier queued
		/// registration instead of adding a second one.
		/// </summary>
		private static readonly Dictionary<Type, Action> BoundTypes = new Dictionary<Type, Action>();

		/// <summary>
		/// Returns the Singleton Bindings.BindingsObject instance.
		/// </summary>
		/// <returns></returns>
		internal static Ninject.Modules.NinjectModule GetSingletonInstance()
		{
			return Singleton;
		}

		/// <summary>
		/// Binds a specified type to a derived type.
		/// </summary>
		/// <typeparam name="TBind"></typeparam>
		/// <typeparam name="TTo"></typeparam>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
		public static void Bind<TBind, TTo>() where TTo : TBind
		{
			// Removing first makes re-binding the same TBind a replacement; Dictionary.Add alone
			// would throw on a duplicate key.
			BoundTypes.Remove(typeof(TBind));
			BoundTypes.Add(typeof(TBind), () => Singleton.Bind<TBind>().To<TTo>());
		}

		private sealed class BindingsObject : Ninject.Modules.NinjectModule
		{
			/// <summary>
			/// Defaults are registered only for types the caller has not queued; queued user
			/// bindings are then applied and the queue is emptied.
			/// </summary>
			public override void Load()
			{
				// IConnectionListener
				if (!BoundTypes.ContainsKey(typeof(IConnectionListener)))
				{
					Bind<IConnectionListener>().To<DefaultConnectionListener>();
				}

				// IProtocoFactory
				if (!BoundTypes.ContainsKey(typeof(IProtocolFactory)))
				{
					Bind<IProtocolFactory>().To<DefaultProtocolFactory>();
				}

				// ILogger
				if (!BoundTypes.ContainsKey(typeof(ILogger)))
				{
					// The logger is the only default bound in singleton scope, so every consumer
					// shares one DebugLogger instance.
					Bind<ILogger>().To<DebugLogger>().InSingletonScope();
				}

				// Others
				if (!BoundTypes.ContainsKey(typeof(MobileDevice)))
				{
					// Self-binding lets the kernel construct MobileDevice while still allowing a
					// caller to substitute a derived type through Bind.
					Bind<MobileDevice>().To<MobileDevice>();
				}

				foreach (var pair in BoundTypes)
				{
					pair.Value();
				}

				// Clearing after replay means a second Load registers only the defaults; any
				// earlier user bindings are not reapplied.
				BoundTypes.Clear();
			}
		}
	}

	/// <summary>
	/// EventArgs containing a reference to a Evritix.Library.MobileDevice object.
	/// </summary>
	public class MobileDeviceEventArgs : EventArgs
	{
		private readonly Evritix.Library.MobileDevice mobileDevice;

		internal MobileDeviceEventArgs(MobileDevice mb)
		{
			this.mobileDevice = mb;
		}

		/// <summary>
		///  Gets the Evritix.Library.MobileDevice object that triggered the event.
		/// </summary>
		public MobileDevice MobileDevice  
		{ 
			get { return mobileDevice; } 
		}
	}

	/// <summary>
	/// Class to pass output data.
	/// </summary>
	public class OutputEventArgs : MobileDeviceEventArgs
	{
		private readonly IOutput output;

		internal OutputEventArgs(MobileDevice mb, IOutput output)
			: base(mb)
		{
			this.output = output;
		}

		/// <summary>
		/// Output associated with the Event.
		/// </summary>
		public IOutput Output { get { return output; } }
	}

	/// <summary>
	/// Class to implement a sensor.
	/// </summary>
	public class SensorEventArgs : MobileDeviceEventArgs
	{
		private readonly ISensor sensor;

		internal SensorEventArgs(MobileDevice mb, ISensor sensor)
			: base(mb)
		{
			this.sensor = sensor;
		}

		/// <summary>
		/// Sensor associated with the Event.
		/// </summary>
		public ISensor Sensor { get { return sensor; } }
	}
}
