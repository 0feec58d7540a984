using System.Collections.Generic;
using System.Linq;

namespace Evritix.WidgetBuilder.ProtocolMessages
{
  using Library.Messages;

  using Widgets;

  /// <summary>
  /// Provides a mechanism for sending new widgets to the phone.
  /// </summary>
  internal class AddWidgetsMessage : ProtocolMessage
  {

    /// <summary>
    /// The widgets to add.
    /// </summary>
    private readonly IEnumerable<Widget> widgets;

    /// <summary>
    /// Initializes a new instance of the <see cref="AddWidgetsMessage"/> class.
    /// </summary>
    /// <param name="widgets"> The widgets to add. </param>
    internal AddWidgetsMessage(IEnumerable<Widget> widgets) : base("addWidgets", false, true)
    {
      this.widgets = widgets;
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
      var list = new List<Dictionary<string, object>>();
      // The sequence is read when packaging rather than in the constructor, so changes made before
      // sending are included.
      foreach (Widget widget in this.widgets)
      {
        var widgetDef = new Dictionary<string, object>
        {
          { "type", widget.WidgetType },
          { "name", widget.Identifier },
          { "x", widget.Position.X },
          { "y", widget.Position.Y },
          { "width", widget.Dimensions.X },
          { "height", widget.Dimensions.Y }
        };

        // GetUpdateInfo clears the widget's pending updates, so the initial definition already
        // carries them and they are not resent later.
        var info = widget.GetUpdateInfo();
        // The fixed keys win: a pending update named x, width, name or type never overrides the
        // values set above.
        foreach (var kvp in info.Where(kvp => !widgetDef.ContainsKey(kvp.Key)))
        {
          widgetDef.Add(kvp.Key, kvp.Value);
        }
        list.Add(widgetDef);
      }

      return new Dictionary<string, object>
      {
        { "message", "addWidgets" },
        { "widgets", list }
      };
    }
  }
}
