using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

using Evritix.Library;
using Evritix.Library.Protocol;

namespace Evritix.WidgetBuilder.Widgets
{
    /// <summary>
    /// A button widget which sends an event on a specific user interaction.
    /// </summary>
    public class SimpleButtonWidget : Widget, IInput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleButtonWidget"/> class.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="mobileDevice">The mobile device.</param>
        public SimpleButtonWidget( Point position, Point dimensions, string identifier, WidgetBuilderMobileDevice mobileDevice )
            : base( position, dimensions, identifier, mobileDevice, "PlainButton" )
        {
        }

        /// <summary>
        /// Occurs when the button is pressed.
        /// </summary>
        public event EventHandler<SimpleButtonEventArgs> ButtonPressedEvent;

        /// <summary>
        /// This receives every message from the communications object, not only messages meant for
        /// this button. The source and event checks do the filtering.
        /// </summary>
        private void ReceiveInput( IDictionary<string, object> data )
        {
            // These preconditions throw on any message that has no "source" or "event" key.
            // Because the handler runs inside OnDataReceived, such an exception goes to whatever
            // raised that event.
            Contract.Requires<ArgumentNullException>( data != null );
            Contract.Requires<ArgumentException>( data.ContainsKey( "source" ) );
            Contract.Requires<ArgumentException>( data.ContainsKey( "event" ) );

            // The `as string` casts turn a non-string value into null, and null never equals the
            // identifier or the event name. Only the release of the button raises the event, not
            // the press.
            if ( data["source"] as string == Identifier && data["event"] as string == "button_released" &&
                ButtonPressedEvent != null )
            {
                this.ButtonPressedEvent( this, new SimpleButtonEventArgs( this ) );
            }
        }

        /// <summary>
        /// Sets the communications that will be used to pass messages between the Mobile Device and 
        /// the widget builder client.
        /// </summary>
        /// <param name="communications">The communications.</param>
        public override void SetCommunications( MobileDeviceCommunications communications )
        {
            base.SetCommunications( communications );

            // Every call adds another lambda, and none is ever removed. Calling this twice makes
            // each release raise ButtonPressedEvent twice. The cast throws if Data is not a
            // dictionary.
            Comms.OnDataReceived += ( sender, args ) => ReceiveInput( (IDictionary<string, object>)args.Data );
        }
    }
}
