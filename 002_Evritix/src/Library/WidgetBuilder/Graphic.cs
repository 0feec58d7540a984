namespace Evritix.Library.WidgetBuilder
{
  using System;
  using System.IO;
  using System.Drawing;
  using System.Drawing.Imaging;

  using Protocol;

  using WidgetBuilder.ProtocolMessages;

  /// <summary>
  /// Represents a graphic to send to a mobile device.
  /// </summary>
  public sealed class Graphic
  {
    /// <summary>
    /// The unique identifier of this graphic.
    /// </summary>
    private readonly string identifier;

    /// <summary>
    /// The image data in PNG format.
    /// </summary>
    private readonly byte[] pngImageData;

    /// <summary>
    /// Determines if the image stretches or scale to fit image boxes.
    /// </summary>
    private readonly bool stretchToFit;

    /// <summary>
    /// Used to communicate internally.
    /// </summary>
    private readonly MobileDeviceCommunications communications;

    /// <summary>
    /// Active means the image has been sent to the phone and not withdrawn since.
    /// </summary>
    private bool active;

    /// <summary>
    /// Usable becomes false once the graphic is replaced or removed; a graphic that is not usable
    /// can never be activated again.
    /// </summary>
    private bool usable;

    /// <summary>
    /// Initializes a new instance of the <see cref="Graphic"/> class.
    /// </summary>
    /// <param name="image">
    /// The image.
    /// </param>
    /// <param name="identifier">
    /// The identifier.
    /// </param>
    /// <param name="stretchToFit">
    /// Determines if the image stretches or scale to fit image boxes.
    /// </param>
    /// <param name="communications">
    /// Used to communicate internally.
    /// </param>
    internal Graphic(Image image, string identifier, bool stretchToFit, MobileDeviceCommunications communications)
    {
      this.identifier = identifier;
      this.stretchToFit = stretchToFit;
      this.communications = communications;

      // The image is encoded once, up front, so later changes to the source Image do not reach the
      // phone.
      using (MemoryStream ms = new MemoryStream())
      {
        image.Save(ms, ImageFormat.Png);
        this.pngImageData = new byte[ms.Length];
        // Saving leaves the stream at its end, so it must be rewound before reading back the
        // bytes.
        ms.Seek(0, SeekOrigin.Begin);
        ms.Read(this.pngImageData, 0, (int)ms.Length);
      }

      // A new graphic starts usable but inactive; nothing is sent to the phone until Activate.
      this.Usable = true;
    }

    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public string Identifier
    {
      get { return this.identifier; }
    }

    /// <summary>
    /// Gets a value indicating whether [stretch to dimensions].
    /// </summary>
    /// <value>
    /// <c>true</c> if [stretch to dimensions]; otherwise, <c>false</c>.
    /// </value>
    public bool StretchToFit
    {
      get { return this.stretchToFit; }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="Graphic"/> is active.
    /// </summary>
    /// <value>
    /// <c>true</c> if active; otherwise, <c>false</c>.
    /// </value>
    public bool Active
    {
      get { return this.active; }
      internal set { this.active = value; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is usable.
    /// </summary>
    /// <value>
    /// <c>true</c> if usable; otherwise, <c>false</c>.
    /// </value>
    public bool Usable
    {
      get { return this.usable; }
      internal set { this.usable = value; }
    }

    /// <summary>
    /// Activates this graphic.
    /// </summary>
    public void Activate()
    {
      // Calling Activate on an active graphic does nothing, so the image is sent at most once per
      // activation.
      if (!this.Active && this.Usable)
      {
        this.communications.SendMessage(new AddGraphicMessage(this.identifier, this.pngImageData, this.stretchToFit));
        this.Active = true;
      }
      else if (!this.Usable)
      {
        throw new InvalidOperationException("Cannot reuse a graphic object.");
      }
    }

    /// <summary>
    /// Removes this graphic.
    /// </summary>
    internal void Remove()
    {
      // An inactive graphic was never sent, so there is nothing on the phone to remove.
      if (this.Active)
      {
        this.communications.SendMessage(new RemoveGraphicMessage(this.identifier));
      }
    }
  }
}
