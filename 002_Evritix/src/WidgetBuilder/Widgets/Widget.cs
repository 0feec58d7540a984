using System.Collections.Generic;
using Evritix.Library.Utility;

namespace Evritix.WidgetBuilder.Widgets
{
  using Library;
  using Library.Protocol;

  using ProtocolMessages;

  /// <summary>
  /// Represents a widget on a the mobile device.
  /// </summary>
  public abstract class Widget
  {
    /// <summary>
    /// The mobile device this widget belongs to.
    /// </summary>
    private readonly MobileDevice mobileDevice;

    /// <summary>
    /// The identifier to use for this widget.
    /// </summary>
    private readonly string identifier;

    /// <summary>
    /// The type of widget.
    /// </summary>
    private readonly string widgetType;

    /// <summary>
    /// The object used to interact with communications.
    /// </summary>
    private MobileDeviceCommunications comms;

    /// <summary>
    /// Initializes a new instance of the <see cref="Widget"/> class.
    /// </summary>
    /// <param name="position">
    /// The position.
    /// </param>
    /// <param name="dimensions">
    /// The dimensions.
    /// </param>
    /// <param name="identifier">
    /// The identifier.
    /// </param>
    /// <param name="mobileDevice">
    /// The mobile device.
    /// </param>
    /// <param name="type">
    /// The type of widget.
    /// </param>
    protected Widget(Point position, Point dimensions, string identifier, WidgetBuilderMobileDevice mobileDevice, string type)
    {
      this.identifier = identifier;
      // Position and dimensions are not queued as updates; they go to the phone with the widget's
      // first add message.
      this.Position = position;
      this.Dimensions = dimensions;
      this.mobileDevice = mobileDevice;
      this.widgetType = type;
    }

    /// <summary>
    /// Gets Comms.
    /// </summary>
    protected MobileDeviceCommunications Comms
    {
        get { return this.comms; }
    }

    private bool initialised = false;

    /// <summary>
    /// Gets the dimensions of this widget.
    /// </summary>
    public Point Dimensions
    {
        get;
        private set;
    }

    /// <summary>
    /// Gets the identifier of this widget.
    /// </summary>
    public string Identifier
    {
      get { return this.identifier; }
    }

    /// <summary>
    /// Gets the mobile device this widget is making its home on.
    /// </summary>
    public MobileDevice MobileDevice
    {
      get { return this.mobileDevice; }
    }

    /// <summary>
    /// Gets the position of this widget.
    /// </summary>
    public Point Position
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets WidgetType.
    /// </summary>
    public string WidgetType
    {
      get { return this.widgetType; }
    }

    /// <summary>
    /// Gets Updates.
    /// </summary>
    protected IDictionary<string, object> Updates
    {
        get { return this.updates; }
    } 

    /// <summary>
    /// Moves this widget.
    /// </summary>
    /// <param name="newPosition">
    /// The new Position of the widget.
    /// </param>
    public void Move(Point newPosition)
    {
      this.Position = newPosition;

      // Removing first lets the new values replace any pending ones without a duplicate key error
      // from Add.
      this.Updates.Remove("x");
      this.Updates.Remove("y");

      this.Updates.Add("x", this.Position.X);
      this.Updates.Add("y", this.Position.Y);

      this.DoUpdate();
    }

    /// <summary>
    /// Resizes this widget.
    /// </summary>
    /// <param name="newDimensions">
    /// The new dimensions of the widget.
    /// </param>
    public void Resize(Point newDimensions)
    {
      this.Dimensions = newDimensions;

      this.Updates.Remove("width");
      this.Updates.Remove("height");

      this.Updates.Add("width", this.Dimensions.X);
      this.Updates.Add("height", this.Dimensions.Y);

      this.DoUpdate();
    }

    /// <summary>
    /// The updates.
    /// </summary>
    private readonly IDictionary<string, object> updates = new Dictionary<string, object>();

    /// <summary>
    /// Returns a dictionary of info that needs to be updated when there is contact with the phone.
    /// As a side effect, this resets the updates dictionary.
    /// </summary>
    /// <returns>
    /// A new dictionary of data.
    /// </returns>
    internal IDictionary<string, object> GetUpdateInfo()
    {
      // A copy is returned before clearing so callers keep the data after the reset.
      var info = new Dictionary<string, object>(this.updates);
      this.updates.Clear();
      return info;
    }

    /// <summary>
    /// Sends the pending updates to the phone if communications are enabled.
    /// </summary>
    protected void DoUpdate()
    {
      // Without communications, changes remain queued and go out with the next add or update
      // message.
      if (this.Comms != null && this.Comms.Enabled)
      {
        this.Comms.SendMessage(new UpdateWidgetsMessage(new List<Widget>() { this }));
      }
    }

    /// <summary>
    /// Records a new value for the given field, to be sent with the next update.
    /// </summary>
    /// <param name="field">
    /// The field that will be updated.
    /// </param>
    /// <param name="value">
    /// The new value the field will have.
    /// </param>
    protected void SetFieldUpdate(string field, object value)
    {
      // The latest value for a field replaces any earlier unsent one.
      this.Updates.Remove(field);
      this.Updates.Add(field, value);
    }

    /// <summary>
    /// Sets the Communications.
    /// </summary>
    /// <param name="communications">
    /// The communications.
    /// </param>
    public virtual void SetCommunications(MobileDeviceCommunications communications)
    {
        this.comms = communications;
    }
  }
}
