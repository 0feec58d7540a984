namespace Evritix.Library
{
	/// <summary>
	/// Builds the protocol spoken over a connection.
	/// </summary>
	public interface IProtocolFactory
	{
		/// <summary>
		/// Gets a protocol for the given connection.
		/// </summary>
		/// <param name="conn">The connection to the mobile device.</param>
		/// <returns>The protocol.</returns>
		IProtocol WithConnection(IConnection conn);
	}
}
