using System.Collections.Generic;
using System.Linq;

namespace Evritix.WidgetBuilder.ProtocolMessages
{
  using Library.Messages;

  using Widgets;

  /// <summary>
  /// Provides a mechanism for removing widgets from the phone.
  /// </summary>
  internal class RemoveWidgetMessage : ProtocolMessage
  {
    /// <summary>
    /// The widget to remove.
    /// </summary>
    private readonly IEnumerable<Widget> widgets;

    /// <summary>
    /// Initializes a new instance of the <see cref="RemoveWidgetMessage"/> class.
    /// </summary>
    /// <param name="widgets"> The widget to remove. </param>
    internal RemoveWidgetMessage(IEnumerable<Widget> widgets)
      : base("removeWidget", false, true)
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
      return new Dictionary<string, object>
      {
        { "message", "removeWidget" },
        { "names", widgets.Select(widget => widget.Identifier) }
      };
    }
  }
}
