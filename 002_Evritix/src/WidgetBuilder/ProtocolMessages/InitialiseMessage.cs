namespace Evritix.WidgetBuilder.ProtocolMessages
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.Contracts;

  using Library.Messages;

  using Widgets;
  /// <summary>
  /// Provides a mechanism for setting the size of the grid on the phone.
  /// </summary>
  internal class InitialiseMessage : ProtocolMessage
  {
    /// <summary>
    /// The width of the grid.
    /// </summary>
    private readonly int gridWidth;

    /// <summary>
    /// The height of the grid.
    /// </summary>
    private readonly int gridHeight;

    /// <summary>
    /// Initializes a new instance of the <see cref="InitialiseMessage"/> class.
    /// This packages the new size of the grid to be sent to the phone.
    /// </summary>
    /// <param name="gridWidth">
    /// Width of the grid.
    /// </param>
    /// <param name="gridHeight">
    /// Height of the grid.
    /// </param>
    internal InitialiseMessage(int gridWidth, int gridHeight) : base("initialise", false, true)
    {
      // Zero is allowed for either dimension; only negative sizes are rejected.
      Contract.Requires<ArgumentException>(gridWidth >= 0);
      Contract.Requires<ArgumentException>(gridHeight >= 0);

      this.gridWidth = gridWidth;
      this.gridHeight = gridHeight;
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
        { "message", "initialise" },
        { "gridWidth", this.gridWidth },
        { "gridHeight", this.gridHeight }
      };
    }
  }
}
