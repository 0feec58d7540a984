using System.Collections.Generic;

namespace Evritix.Library.WidgetBuilder.ProtocolMessages
{
  using System;

  using Messages;

  /// <summary>
  /// Provides a mechanism for sending new images to the phone.
  /// </summary>
  internal class AddGraphicMessage : ProtocolMessage
  {
    /// <summary>
    /// The name of the graphic.
    /// </summary>
    private readonly string identifier;

    /// <summary>
    /// The Image data of the graphic.
    /// </summary>
    private readonly string image;

    /// <summary>
    /// Scale or Stretch to fit.
    /// </summary>
    private readonly bool stretch;

    /// <summary>
    /// Initializes a new instance of the <see cref="AddGraphicMessage"/> class.
    /// </summary>
    /// <param name="identifier">
    /// The unique name of the graphic.
    /// </param>
    /// <param name="pngImageData">
    /// The PNG Image Data.
    /// </param>
    /// <param name="stretchToDimensions">
    /// The stretchToDimensions.
    /// </param>
    internal AddGraphicMessage(string identifier, byte[] pngImageData, bool stretchToDimensions) : base("addGraphic", false, true)
    {
      this.identifier = identifier;
      // The PNG bytes travel as Base64 text because the packaged message holds only strings,
      // numbers and collections.
      this.image = Convert.ToBase64String(pngImageData);
      this.stretch = stretchToDimensions;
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
      // The graphics entry is a list even for one image; the resize value is "stretch" when
      // stretching and "scale" otherwise.
      return new Dictionary<string, object>
      {
        { "message", "addGraphic" },
        { "graphics", new List<object> { new Dictionary<string, object> { { "name", this.identifier }, { "data", this.image }, { "resize", this.stretch ? "stretch" : "scale" } } } }
      };
    }
  }
}
