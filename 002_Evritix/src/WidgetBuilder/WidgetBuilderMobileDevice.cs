namespace Evritix.WidgetBuilder
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.Contracts;
  using Library;
  using Library.Messages;
  using Library.WidgetBuilder;
  using Library.WidgetBuilder.ProtocolMessages;

  using ProtocolMessages;

  using Widgets;

  /// <summary>
  /// Provides methods to interact with a Mobile device.
  /// </summary>
  public sealed class WidgetBuilderMobileDevice : MobileDevice
  {
    /// <summary>
    /// The widgets in use, by identifier.
    /// </summary>
    private readonly IDictionary<string, Widget> widgets = new Dictionary<string, Widget>();

    /// <summary>
    /// The graphics in use, by identifier.
    /// </summary>
    private readonly IDictionary<string, Graphic> graphics = new Dictionary<string, Graphic>();

    /// <summary>
    /// Set once the grid size has been sent; widgets may not be added before that.
    /// </summary>
    private bool initialised;

    /// <summary>
    /// Initializes a new instance of the <see cref="WidgetBuilderMobileDevice"/> class.
    /// </summary>
    /// <param name="connection">
    /// The connection.
    /// </param>
    /// <param name="protocolFactory">
    /// The protocol Factory.
    /// </param>
    public WidgetBuilderMobileDevice(IConnection connection, IProtocolFactory protocolFactory) : base(connection, protocolFactory)
    {
      this.Initialised = false;

      // Every device starts with a vibration output under the identifier "forceFeedback".
      this.AddOutput(new ForceFeedback("forceFeedback", this));
    }

    /// <summary>
    /// Gets a value indicating whether this MobileDevice has been initialised.
    /// </summary>
    public bool Initialised
    {
      get { return this.initialised; }
      private set { this.initialised = value; }
    }

    /// <summary>
    /// Gets the widgets currently in use by this <see cref="WidgetBuilderMobileDevice"/>.
    /// </summary>
    public IEnumerable<Widget> Widgets
    {
      get { return this.widgets.Values; }
    }

    /// <summary>
    /// Adds a widget, and initialises it on the mobile device if this MobileDevice is initialised.
    /// </summary>
    /// <param name="widget">
    /// The widget to add.
    /// </param>
    public void AddWidget(Widget widget)
    {
      this.AddWidgets(new List<Widget>() {widget});
    }

    /// <summary>
    /// Removes a widget from the MobileDevice (if it exists).
    /// </summary>
    /// <param name="widget">
    /// The widget to remove.
    /// </param>
    public void RemoveWidget(Widget widget)
    {
      this.RemoveWidgets(new List<Widget>() { widget });
    }

    /// <summary>
    /// Removes a widget from the MobileDevice (if it exists).
    /// </summary>
    /// <param name="widgets">
    /// The widget to remove.
    /// </param>
    public void RemoveWidgets(IEnumerable<Widget> widgets)
    {
      // Each widget is taken off the tables its kind was added to and off the widget table, then
      // the phone is told.
      foreach (Widget w in widgets)
      {
        this.ForgetWidget(w);
      }

      this.SendMessage(new RemoveWidgetMessage(widgets));
    }

    /// <summary>
    /// Takes a widget off the inputs, outputs or sensors, as its kind was added, and off the widget
    /// table, without telling the phone.
    /// </summary>
    /// <param name="widget">
    /// The widget to forget.
    /// </param>
    private void ForgetWidget(Widget widget)
    {
      if (widget is IInput)
      {
        this.RemoveInput(widget.Identifier);
      }

      if (widget is IOutput)
      {
        this.RemoveOutput(widget.Identifier);
      }

      if (widget is ISensor)
      {
        this.RemoveSensor(widget.Identifier);
      }

      this.widgets.Remove(widget.Identifier);
    }

    /// <summary>
    /// Adds a new widget, and initialises it on the mobile device if this MobileDevice is initialised.
    /// </summary>
    /// <param name="widgets">
    /// The widgets you want to add.
    /// </param>
    public void AddWidgets(IEnumerable<Widget> widgets)
    {
      if (!this.Initialised)
      {
        // Adding before Initialise would place widgets on a phone with no grid.
        throw new InvalidOperationException("Mobile Device not initialised");
      }
      // The message is sent before the local table changes, so a duplicate identifier is replaced
      // locally while the phone receives the new definition.
      this.SendMessage(new AddWidgetsMessage(widgets));

      foreach (var widget in widgets)
      {
        // An earlier widget with the same identifier is dropped first, or Add below would throw on
        // the duplicate key.
        if (this.widgets.ContainsKey(widget.Identifier))
        {
          this.ForgetWidget(this.widgets[widget.Identifier]);
        }

        this.widgets.Add(widget.Identifier, widget);
        if (widget is IInput)
        {
          this.AddInput((IInput)widget);
        }

        if (widget is IOutput)
        {
          this.AddOutput((IOutput)widget);
        }

        if (widget is ISensor)
        {
          this.AddSensor((ISensor)widget);
        }
      }
    }

    /// <summary>
    /// Creates and adds a new graphic.
    /// </summary>
    /// <param name="identifier">
    /// The identifier.
    /// </param>
    /// <param name="stretchToFit">
    /// Determines whether to stretch the image to the graphic dimensions or scale the image to fit the graphic dimensions.
    /// </param>
    /// <param name="image">
    /// The image.
    /// </param>
    /// <returns>
    /// The new Graphic.
    /// </returns>
    public Graphic AddGraphic(string identifier, bool stretchToFit, System.Drawing.Image image)
    {
      // The graphic is built with this device's communications, so Activate sends through it.
      return this.AddGraphic(new Graphic(image, identifier, stretchToFit, this.GetCommunicationsObject()));
    }

    /// <summary>
    /// Registers a new graphic with this MobileDevice.
    /// </summary>
    /// <param name="graphic">
    /// The new graphic to add.
    /// </param>
    /// <returns>
    /// The image.
    /// </returns>
    public Graphic AddGraphic(Graphic graphic)
    {
      // A new graphic replaces any with the same identifier; the old one is marked inactive and
      // unusable so it cannot be activated or removed again.
      if (this.graphics.ContainsKey(graphic.Identifier))
      {
        // A graphic with the same identifier is replaced, so the old one can no longer be used.
        this.graphics[graphic.Identifier].Active = false;
        this.graphics[graphic.Identifier].Usable = false;
      }

      graphic.Usable = true;
      this.graphics[graphic.Identifier] = graphic;
      return graphic;
    }

    /// <summary>
    /// Removes a graphic from this MobileDevice if it is initialised.
    /// </summary>
    /// <param name="graphic">
    /// The graphic to remove.
    /// </param>
    public void RemoveGraphic(Graphic graphic)
    {
      // Only a graphic that is currently on the phone can be removed; otherwise this throws.
      if (graphic.Active && graphic.Usable)
      {
        graphic.Active = false;
        graphic.Usable = false;
        this.graphics.Remove(graphic.Identifier);
        this.SendMessage(new RemoveGraphicMessage(graphic.Identifier));
      }
      else
      {
        throw new ArgumentException("Graphic is not initialised on the mobile device.");
      }
    }

    /// <summary>
    /// Initialises the mobile device with the given grid size and an initial set of widgets.
    /// </summary>
    /// <param name="gridDimensions">
    /// The grid dimensions.
    /// </param>
    /// <param name="widgets">
    /// The widgets to start with.
    /// </param>
    public void Initialise(Point gridDimensions, IEnumerable<Widget> widgets)
    {
      // The grid must be sent before any widgets so the phone can place them.
      this.SendMessage(new InitialiseMessage(gridDimensions.X, gridDimensions.Y));
      
      this.SendMessage(new AddWidgetsMessage(widgets));
      this.Initialised = true;

      // Unlike AddWidgets, a duplicate identifier here makes Add throw, including one already
      // added earlier.
      foreach (var widget in widgets)
      {
          this.widgets.Add(widget.Identifier, widget);
          if (widget is IInput)
            this.AddInput((IInput)widget);
          if (widget is IOutput)
            this.AddOutput((IOutput)widget);
          if (widget is ISensor)
            this.AddSensor((ISensor)widget);
      }
    }

    /// <summary>
    /// Initialises the mobile device with the given grid size.
    /// </summary>
    /// <param name="gridDimensions">
    /// The grid dimensions.
    /// </param>
    public void Initialise(Point gridDimensions)
    {
      this.SendMessage(new InitialiseMessage(gridDimensions.X, gridDimensions.Y));
      this.Initialised = true;
    }

    /// <summary>
    /// Reserves the message names used by this assembly.
    /// </summary>
    static WidgetBuilderMobileDevice()
    {
      // Reserving these names when the class is first used stops other message types from claiming
      // them.
      ProtocolMessage.ReserveMessage("initialise");
      ProtocolMessage.ReserveMessage("addWidgets");
      ProtocolMessage.ReserveMessage("updateWidgets");
      ProtocolMessage.ReserveMessage("removeWidget");
      ProtocolMessage.ReserveMessage("addGraphic");
      ProtocolMessage.ReserveMessage("removeGraphic");
    }
  }
}
