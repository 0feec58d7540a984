using System.Collections.Generic;

namespace Evritix.Library.WidgetBuilder.ProtocolMessages
{
  using System.Diagnostics.Contracts;

  using Messages;

  /// <summary>
  /// Provides a mechanism for removing graphics from the phone.
  /// </summary>
  internal class RemoveGraphicMessage : ProtocolMessage
  {
     /// <summary>
    /// The graphic to remove.
    /// </summary>
    private readonly IEnumerable<string> identifiers;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoveGraphicMessage"/> class.
    /// </summary>
    /// <param name="identifier"> The graphic to remove. </param>
    internal RemoveGraphicMessage(string identifier) : base("removeGraphic", false, true)
    {
      // One identifier is wrapped in a list so the phone always receives an array of names.
      this.identifiers = new List<string> { identifier };
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoveGraphicMessage"/> class.
    /// </summary>
    /// <param name="identifiers">
    /// The identifier.
    /// </param>
    internal RemoveGraphicMessage(IEnumerable<string> identifiers) : base("removeGraphic", false, true)
    {
      // The sequence is stored without copying and read when the message is packaged.
      this.identifiers = identifiers;
    }

    /// <summary>
    /// Packages this message into a standardised form that can be transmitted to the
    /// Mobile Device.<br />
    /// </summary>
    /// <returns>
    /// The packaged mobile device.
    /// </returns>
    public override IDictionary<string, object> PackageMessage()
    {
      // An empty sequence still produces a valid message with an empty names list.
      return new Dictionary<string, object>
      {
        { "message", "removeGraphic" },
        { "names", this.identifiers }
      };
    }
  }
}
