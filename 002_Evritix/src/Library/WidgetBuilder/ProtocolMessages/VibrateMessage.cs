using System.Diagnostics.Contracts;

namespace Evritix.Library.WidgetBuilder.ProtocolMessages
{
  using System;
  using System.Collections.Generic;

  using Messages;

  /// <summary>
  /// Provides a mechanism for cause Mobile Device to vibrate.
  /// </summary>
  internal class VibrateMessage : ProtocolMessage
  {
    /// <summary>
    /// The duration.
    /// </summary>
    private readonly int duration;

    /// <summary>
    /// Initializes a new instance of the <see cref="VibrateMessage"/> class.
    /// </summary>
    /// <param name="duration">
    /// The duration.
    /// </param>
    internal VibrateMessage(int duration) : base("vibrate", false, true)
    {
      Contract.Requires<ArgumentException>(duration >= 0);
      this.duration = duration;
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
      return new Dictionary<string, object>
      {
        { "message", "vibrate" },
        { "duration", this.duration }
      };
    }
  }
}
