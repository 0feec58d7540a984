/*
 * Gives every connection a new JsonProtocol, so each connection uses the line-based JSON protocol.
 */
namespace Evritix.Library
{
    public class DefaultProtocolFactory : IProtocolFactory
    {
        #region Public Methods
        public IProtocol WithConnection(IConnection conn)
        {
            return new JsonProtocol(conn);
        }
        #endregion
    }
}
