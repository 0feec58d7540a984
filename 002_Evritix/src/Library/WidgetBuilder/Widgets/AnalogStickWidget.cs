/*
 * A widget shown on the phone as an analog stick, which also registers as a sensor that reports
 * the stick's position. Setters and image changes record a field in the widget's pending updates
 * and then call DoUpdate, which sends them only once communications are set and enabled; otherwise
 * they wait until the pending updates are next drained into a message. SetCommunications must run
 * before position data can be read, since it hooks the handler that parses each received message
 * into X and Y.
 */
using System;
using System.Diagnostics.Contracts;
using Evritix.Library.Protocol;
using Evritix.Library.Sensors;
using Evritix.WidgetBuilder;
using Evritix.WidgetBuilder.Widgets;
using System.Collections;  
using System.Collections.Generic;
using Evritix.Library.Utility;

namespace Evritix.Library.WidgetBuilder.Widgets
{
    public class AnalogStickWidget : Widget, ISensor
    {
        private float motionDiameter = 0.7f;
        private float padDiameter = 0.7f;

        public AnalogStickWidget(Point position, Point dimensions, string identifier, WidgetBuilderMobileDevice mobileDevice) :
            base(position, dimensions, identifier, mobileDevice, "AnalogStick")
        {
        }

        /// <summary>
        /// Set only by Activate and Deactivate, each time after the sensor helper has been called.
        /// </summary>
        public bool Active
        {
            get;
            private set;
        }

        public void Activate()
        {
            SensorHelper.ActivateSensor(this, MobileDevice);
            Active = true;
        }

        public void Deactivate()
        {
            SensorHelper.DeactivateSensor(this, MobileDevice);
            Active = false;
        }

        private bool visible;

        public bool Visible
        {
            get { return visible; }
            // The field is recorded before DoUpdate so that the new value goes out in the same
            // update message.
            set
            {
                SetFieldUpdate("visible", value);
                visible = value;
                DoUpdate();
            }
        }

        /// <summary>
        /// Each received message must carry an "info" dictionary whose x and y entries are boxed
        /// floats, since the casts below unbox them exactly; for example info {x: 0.5f, y: -0.2f}
        /// sets X to 0.5 and Y to -0.2, while a double or a missing key fails the contract.
        /// </summary>
        private void Update(IDictionary<string, object> data)
        {
            {
                Contract.Requires<ArgumentNullException>(data != null);
                Contract.Requires<ArgumentException>(data.ContainsKey("info"));
                Contract.Requires<ArgumentException>(Evritix.Library.Utility.Verify.DictionaryContains<float>(data["info"], "x", "y"));
            }

          var info = data["info"] as IDictionary<string, object>;
          this.X = (float)info["x"];
          this.Y = (float)info["y"];
        }

        private Graphic padImage;

        private Graphic baseImage;

        /// <summary>
        /// Changes the image of the stick's pad, activating the graphic if needed.
        /// </summary>
        /// <param name="graphic">The graphic to show on the pad.</param>
        public void ChangePadImage(Graphic graphic)
        {
          Contract.Requires<ArgumentNullException>(graphic != null);
          Contract.Requires<ArgumentException>(graphic.Usable);

          // Activating first sends the graphic's add message ahead of the widget update that names
          // its identifier.
          if (!graphic.Active)
          {
            graphic.Activate();
          }

          this.SetFieldUpdate("image_pad", graphic.Identifier);
          this.PadImage = graphic;
          this.DoUpdate();
        }

        /// <summary>
        /// Takes the same steps as ChangePadImage, for the stick's base image under the
        /// "image_base" field.
        /// </summary>
        public void ChangeBaseImage(Graphic graphic)
        {
          Contract.Requires<ArgumentNullException>(graphic != null);
          Contract.Requires<ArgumentException>(graphic.Usable);

          if (!graphic.Active)
          {
            graphic.Activate();
          }

          this.SetFieldUpdate("image_base", graphic.Identifier);
          this.BaseImage = graphic;
          this.DoUpdate();
        }

        public Graphic PadImage
        {
            get { return this.padImage; }
            private set { this.padImage = value; }
        }

        public Graphic BaseImage
        {
            get { return this.baseImage; }
            private set { this.baseImage = value; }
        }

        private float x;
        private float y;

        public float X
        {
            get { return x; }
            private set { x = value; }
        }

        public float Y
        {
            get { return y; }
            private set { y = value; }
        }

        #region Overrides of Widget

        public override void SetCommunications(MobileDeviceCommunications communications)
        {
            base.SetCommunications(communications);
            // Each call adds another handler to the communications object, so received data is
            // parsed once per call made.
            Comms.OnDataReceived += (sender, args) =>
              {
                  Update((IDictionary<string, object>)args.Data);
              };
        }

        #endregion
    }
}
