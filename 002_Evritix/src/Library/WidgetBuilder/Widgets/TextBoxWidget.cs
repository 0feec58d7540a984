using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace Evritix.Library.WidgetBuilder.Widgets
{
    using Evritix.WidgetBuilder;
    using Evritix.WidgetBuilder.Widgets;

    using SysDrawing = System.Drawing;

    /// <summary>
    /// A widget containing a box of text, with configurable alignment, formatting, and colour.
    /// </summary>
    public class TextBoxWidget : Widget, IOutput
    {
        /// <summary>
        /// Represents a vertical position within a rectangle.
        /// </summary>
        public enum VerticalAlignment : byte
        {
            /// <summary>
            /// Align text above the middle of the rectangle.
            /// </summary>
            Top,
            /// <summary>
            /// Align text in the middle of the rectangle.
            /// </summary>
            Middle,
            /// <summary>
            /// Align text below the middle of the rectangle.
            /// </summary>
            Bottom
        }

        /// <summary>
        /// Represents a horizontal position within a rectangle.
        /// </summary>
        public enum HorizontalAlignment : byte
        {
            /// <summary>
            /// Align text left of the middle of the rectangle.
            /// </summary>
            Left,
            /// <summary>
            /// Align text in the middle of the rectangle.
            /// </summary>
            Center,
            /// <summary>
            /// Align text right of the middle of the rectangle.
            /// </summary>
            Right
        }

        private bool visible = true;
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="TextBoxWidget"/> is visible.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                // The device receives exactly the value given. There is no validation.
                SetFieldUpdate( "visible", value );
                this.visible = value;
                DoUpdate();
            }
        }

        private string text = String.Empty;

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                // A null value is passed through to the device unchanged and stored as is.
                SetFieldUpdate( "text", value );
                this.text = value;
                DoUpdate();
            }
        }

        private VerticalAlignment valign = VerticalAlignment.Middle;

        /// <summary>
        /// Gets or sets the vertical text alignment.
        /// </summary>
        /// <value>The vertical text alignment.</value>
        public VerticalAlignment VAlign
        {
            get
            {
                return this.valign;
            }
            set
            {
                // The device receives the lower-case name rather than the enum's number, so the
                // enum members can be reordered without changing what is sent.
                SetFieldUpdate( "vAlign", ConvertVAlign( value ) );
                this.valign = value;
                DoUpdate();
            }
        }

        private HorizontalAlignment halign = HorizontalAlignment.Center;

        /// <summary>
        /// Gets or sets the horizontal text alignment.
        /// </summary>
        /// <value>The horizontal text alignment.</value>
        public HorizontalAlignment HAlign
        {
            get
            {
                return this.halign;
            }
            set
            {
                // HorizontalAlignment.Center goes to the device as "middle", not "center", to
                // match the word the vertical alignment uses.
                SetFieldUpdate( "hAlign", ConvertHAlign( value ) );
                this.halign = value;
                DoUpdate();
            }
        }

        /// <summary>
        /// This default is never sent to the device on its own. Only the setter sends textColour.
        /// </summary>
        private SysDrawing.Color color = SysDrawing.Color.White;

        /// <summary>
        /// Gets or sets the color of the text.
        /// </summary>
        /// <value>The color of the text.</value>
        public SysDrawing.Color Color
        {
            get
            {
                return this.color;
            }
            set
            {
                // The colour is sent as a list in R, G, B, A order, each part from 0 to 255. For
                // example, opaque red becomes [255, 0, 0, 255].
                SetFieldUpdate( "textColour", new List<int> { value.R, value.G, value.B, value.A } );
                this.color = value;
                DoUpdate();
            }
        }

        private bool bold = false;

        /// <summary>
        /// Gets or sets a value indicating whether the text is bold.
        /// </summary>
        /// <value><c>true</c> if the text is bold; otherwise, <c>false</c>.</value>
        public bool Bold
        {
            get
            {
                return this.bold;
            }
            set
            {
                SetFieldUpdate( "textBold", value );
                this.bold = value;
                DoUpdate();
            }
        }

        private bool italic = false;

        /// <summary>
        /// Gets or sets a value indicating whether the text is italic.
        /// </summary>
        /// <value><c>true</c> if the text is italic; otherwise, <c>false</c>.</value>
        public bool Italic
        {
            get
            {
                return this.italic;
            }
            set
            {
                SetFieldUpdate( "textItalic", value );
                this.italic = value;
                DoUpdate();
            }
        }

        /// <summary>
        /// Zero is both the starting value and the clamp result, and it is not sent until Size is
        /// set.
        /// </summary>
        private float textSize = 0f;

        /// <summary>
        /// Gets or sets the size of the text.
        /// </summary>
        /// <remarks>If the size is invalid, the size will be clamped at zero.</remarks>
        /// <value>The size of the text.</value>
        public float Size
        {
            get
            {
                return this.textSize;
            }
            set
            {
                // Negative values become 0. NaN fails the comparison, so it is passed through
                // unchanged.
                if ( value <= 0f )
                {
                    value = 0f;
                }
                SetFieldUpdate( "textSize", value );
                this.textSize = value;
                DoUpdate();
            }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="TextBoxWidget"/> class.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="dimensions">The dimensions.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="mobileDevice">The mobile device.</param>
        public TextBoxWidget( Point position, Point dimensions, string identifier, WidgetBuilderMobileDevice mobileDevice )
            : base( position, dimensions, identifier, mobileDevice, "TextBox" )
        {
        }
        
        private static string ConvertVAlign( VerticalAlignment valignment )
        {
            switch ( valignment )
            {
                case VerticalAlignment.Top:
                    return "top";
                case VerticalAlignment.Middle:
                    return "middle";
                case VerticalAlignment.Bottom:
                    return "bottom";
                // A value cast from an undefined byte reaches this branch and is sent as an empty
                // string.
                default:
                    return String.Empty;
            }
        }

        private static string ConvertHAlign( HorizontalAlignment halignment )
        {
            switch ( halignment )
            {
                case HorizontalAlignment.Left:
                    return "left";
                case HorizontalAlignment.Center:
                    // "middle" is the wire name for Center. Changing it would break the device's
                    // matching of this value.
                    return "middle";
                case HorizontalAlignment.Right:
                    return "right";
                default:
                    return String.Empty;
            }
        }
    }
}
