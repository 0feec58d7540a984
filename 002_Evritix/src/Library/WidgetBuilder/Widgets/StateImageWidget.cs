using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace Evritix.Library.WidgetBuilder.Widgets
{
    using Evritix.WidgetBuilder;
    using Evritix.WidgetBuilder.Widgets;

    /// <summary>
    /// A widget that indicates a state by changing the image userd.
    /// </summary>
    public class StateImageWidget : Widget, IOutput
    {
        /// <summary>
        /// Copied from the constructor argument, so later changes to the caller's list do not reach
        /// this widget. Every entry was checked usable and activated before it was stored.
        /// </summary>
        private readonly List<Graphic> graphics;

        /// <summary>
        /// The live list is handed out, not a copy. Adding or removing entries here changes the
        /// range that State clamps against, but the device is not sent the new image list.
        /// </summary>
        public List<Graphic> Graphics
        {
            [Pure]
            get
            {
                return this.graphics;
            }
        }

        private bool visible = true;

        public bool Visible
        {
            [Pure]
            get
            {
                return this.visible;
            }
            [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Boolean cannot be null and any value is valid." )]
            set
            {
                // The change is recorded before the field is assigned, and DoUpdate then sends it.
                // This order is used by every setter in these widgets.
                SetFieldUpdate( "visible", value );
                visible = value;
                DoUpdate();
            }
        }

        private int state = 0;

        /// <summary>
        /// Gets or sets the state of the widget.
        /// if the value exceeds the number of graphics it is set to the maximum value of the range.
        /// if the value is negative, it is set to zero.
        /// </summary>
        public int State
        {
            [Pure]
            get
            {
                return this.state;
            }

            set
            {
                // The result is an index into graphics. For example, with three graphics, a value
                // of 5 becomes 2 and a value of -1 becomes 0. With an empty list every value
                // becomes 0.
                int clampedValue = 0;
                if ( value <= 0 )
                {
                    clampedValue = 0;
                }
                else if ( value >= this.graphics.Count )
                {
                    clampedValue = Math.Max( this.graphics.Count - 1, 0 );
                }
                else
                {
                    clampedValue = value;
                }
                SetFieldUpdate( "state", clampedValue );
                this.state = clampedValue;
                DoUpdate();                
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StateImageWidget"/> class.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="mobileDevice">The mobile device.</param>
        /// <param name="graphics">The graphics.</param>
        /// <exception cref="ArgumentException">If the list of graphics references unusable graphics.</exception>
        [SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Checked with a contract and exception." )]
        public StateImageWidget( Point position, Point dimensions, string identifier, WidgetBuilderMobileDevice mobileDevice, List<Graphic> graphics )
            : base( position, dimensions, identifier, mobileDevice, "StateImage" )
        {
            // This runs before the list is copied, so the copy is made only from graphics that
            // have already been checked. A null list fails here, inside the LINQ call.
            if ( !graphics.All( g => g.Usable ) )
            {
                throw new ArgumentException( "All graphics must be usable." );
            }
            Contract.EndContractBlock();

            // Each graphic is activated before its identifier is listed, so the device is only
            // told about images that are active.
            this.graphics = new List<Graphic>( graphics );
            foreach ( Graphic graphic in this.graphics )
            {
                graphic.Activate();
            }
            // The image order sent to the device matches the list order, which lets State act as a
            // position in that list.
            SetFieldUpdate( "images", this.graphics.Select( graphic => graphic.Identifier ) );
        }
    }
}
