using System;

namespace Evritix.Library
{
	/// <summary>
	/// The interface implemented by components that consume incoming data.
	/// </summary>
	/// <typeparam name="T">The type of data consumed.</typeparam>
	public interface IConsumer<T>
	{
		/// <summary>
		/// Gets the delegate that incoming data is passed to.
		/// </summary>
		Action<T> Consume { get; }
	}
}
