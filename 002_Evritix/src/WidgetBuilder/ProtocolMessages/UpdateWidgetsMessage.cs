namespace Evritix.WidgetBuilder.ProtocolMessages
{
    using System.Collections.Generic;

    using Library.Messages;

    using Widgets;

    /// <summary>
    /// Provides a mechanism for updating existing widgets.
    /// </summary>
    internal class UpdateWidgetsMessage : ProtocolMessage
    {
        /// <summary>
        /// The widgets to update.
        /// </summary>
        private readonly IEnumerable<Widget> widgets;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateWidgetsMessage"/> class.
        /// </summary>
        /// <param name="widgets"> The widgets to update. </param>
        internal UpdateWidgetsMessage(IEnumerable<Widget> widgets)
          : base("updateWidgets", false, true)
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
            var list = new List<IDictionary<string, object>>();
            foreach (Widget widget in this.widgets)
            {
                // Reading the update info clears the widget's pending changes, so each change is
                // sent once.
                var info = widget.GetUpdateInfo();

                // Any pending type or name entry is dropped so the widget's own type and
                // identifier always identify it.
                info.Remove("type");
                info.Remove("name");

                info.Add("type", widget.WidgetType);
                info.Add("name", widget.Identifier);

                list.Add(info);
            }

            return new Dictionary<string, object>
            {
                { "message", "updateWidgets" },
                { "widgets", list }
            };
        }
    }
}
