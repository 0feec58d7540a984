/*
 * Drives the widget-builder library end to end through a Phone, which plays the handset over the
 * local TCP and UDP ports. Each test builds widgets on phone.Device, calls device methods, then
 * reads the JSON items the library sends with Next, or feeds it phone input with Send and Udp.
 * Next drops every item up to its match, so the tests read messages in the order they are sent.
 * Effects of phone input are polled with Phone.Wait rather than asserted at once, and every test
 * disposes its Phone so the next one can listen again.
 */
namespace Evritix.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using Evritix.Library;
    using Evritix.Library.Protocol;
    using Evritix.Library.WidgetBuilder;
    using Evritix.Library.WidgetBuilder.Widgets;
    using Evritix.WidgetBuilder;
    using Evritix.WidgetBuilder.Widgets;

    using Newtonsoft.Json.Linq;

    using Xunit;

    using Point = Evritix.Library.Point;

    public class WidgetBuilderTests
    {
        /// <summary>
        /// A one-by-one cell, used wherever a test does not care about placement.
        /// </summary>
        private static readonly Point Size = new Point(1, 1);

        [Fact]
        public void LaysOutTheScreen()
        {
            using (var phone = new Phone())
            {
                var device = phone.Device;
                var button = new SimpleButtonWidget(new Point(0, 1), new Point(2, 1), "fire", device);
                // Adding a widget before Initialise is expected to throw, and a negative grid
                // width to be refused.
                Assert.Throws<InvalidOperationException>(() => device.AddWidget(button));
                Assert.Throws<ArgumentException>(() => device.Initialise(new Point(-1, 3)));

                var text = new TextBoxWidget(new Point(2, 0), new Point(2, 1), "label", device);
                text.Text = "hello";
                // On a 4 by 3 grid the button covers cells 0 and 1 of row 1 and the text box cells
                // 2 and 3 of row 0. The expected JSON keeps the array order, calls the button
                // PlainButton, and gives only the text box a text field.
                device.Initialise(new Point(4, 3), new Widget[] { button, text });
                JObject initialise = phone.Next("initialise");
                Assert.Equal(new[] { 4, 3 }, new[] { (int)initialise["gridWidth"], (int)initialise["gridHeight"] });
                Assert.Equal(
                    "[{\"type\":\"PlainButton\",\"name\":\"fire\",\"x\":0,\"y\":1,\"width\":2,\"height\":1},"
                    + "{\"type\":\"TextBox\",\"name\":\"label\",\"x\":2,\"y\":0,\"width\":2,\"height\":1,\"text\":\"hello\"}]",
                    phone.Next("addWidgets")["widgets"].ToString(Newtonsoft.Json.Formatting.None));
                // A second widget named "label" makes Initialise throw, yet the test expects one
                // more addWidgets item. Reading it here keeps later Next calls from matching it.
                Assert.Throws<ArgumentException>(() => device.Initialise(new Point(4, 3), new Widget[] { new TextBoxWidget(Point.Zero, Size, "label", device) }));
                phone.Next("addWidgets");

                // Both widgets sit at Point.Zero, so overlapping placement is accepted.
                device.AddWidgets(new Widget[] { new StateImageWidget(Point.Zero, Size, "lamp", device, new List<Graphic>()), new AnalogStickWidget(Point.Zero, Size, "stick", device) });
                Assert.Equal(new[] { "StateImage", "AnalogStick" }, phone.Next("addWidgets")["widgets"].Select(widget => (string)widget["type"]));
                text.Italic = true;
                // A single property change goes out as an updateWidgets item holding only that
                // field, ahead of type and name.
                Assert.Equal("{\"textItalic\":true,\"type\":\"TextBox\",\"name\":\"label\"}", phone.Next("updateWidgets")["widgets"][0].ToString(Newtonsoft.Json.Formatting.None));
                // "forceFeedback" is already the identifier of the device's built-in output, so a
                // widget of that name is refused.
                Assert.Throws<ArgumentException>(() => device.AddWidget(new TextBoxWidget(Point.Zero, Size, "forceFeedback", device)));
            }
        }

        [Fact]
        public void RemovesWidgetsAndTellsThePhone()
        {
            using (var phone = new Phone())
            {
                var device = phone.Device;
                var button = new SimpleButtonWidget(Point.Zero, Size, "fire", device);
                var text = new TextBoxWidget(Point.Zero, Size, "label", device);
                var stick = new AnalogStickWidget(Point.Zero, Size, "stick", device);
                var other = new SimpleButtonWidget(Point.Zero, Size, "other", device);
                device.Initialise(new Point(4, 3), new Widget[] { button, text, stick, other });
                // Activating the stick means removing it later must first send stopSensor.
                stick.Activate();
                int presses = 0;
                int otherPresses = 0;
                button.ButtonPressedEvent += (sender, args) => presses++;
                other.ButtonPressedEvent += (sender, args) => otherPresses++;

                device.RemoveWidget(button);
                Assert.Equal("[\"fire\"]", phone.Next("removeWidget")["names"].ToString(Newtonsoft.Json.Formatting.None));
                // Once the release for "other" is handled, the earlier one for the removed "fire"
                // has been handled too. So presses is checked only after the wait.
                phone.Send("{\"source\":\"fire\",\"event\":\"button_released\"}");
                phone.Send("{\"source\":\"other\",\"event\":\"button_released\"}");
                Phone.Wait(() => otherPresses == 1);
                Assert.Equal(0, presses);
                device.RemoveWidgets(new Widget[] { text, stick, other });
                Assert.Equal("stick", (string)phone.Next("stopSensor")["names"][0]);
                // Removing three widgets at once sends one removeWidget item, with the names in
                // the order given.
                Assert.Equal(new[] { "label", "stick", "other" }, phone.Next("removeWidget")["names"].Select(name => (string)name));
                Assert.Empty(device.Widgets);

                var newText = new TextBoxWidget(Point.Zero, Size, "label", device);
                // Adding the removed text box and then a new widget with the same name leaves only
                // the new one, and no exception.
                device.AddWidget(text);
                device.AddWidget(newText);
                Assert.Same(newText, device.Widgets.Single());
                Assert.Equal("label", (string)phone.Next("addWidgets")["widgets"][0]["name"]);
                newText.Bold = true;
                // The first item that is not addWidgets must be the update from Bold, so no other
                // message comes in between.
                Assert.Equal("updateWidgets", (string)phone.Next(item => (string)item["message"] != "addWidgets")["message"]);
            }
        }

        [Fact]
        public void ChangesWidgetsAndClampsTheirValues()
        {
            using (var phone = new Phone())
            using (var bitmap = new Bitmap(2, 2))
            {
                var device = phone.Device;
                var text = new TextBoxWidget(Point.Zero, Size, "label", device);
                // The state image lists its graphics by name, in the order of the list.
                var lamp = new StateImageWidget(Point.Zero, Size, "lamp", device, new List<Graphic> { device.AddGraphic("off", false, bitmap), device.AddGraphic("on", false, bitmap) });
                var stick = new AnalogStickWidget(Point.Zero, Size, "stick", device);
                device.Initialise(new Point(4, 3), new Widget[] { text, lamp, stick });
                Assert.Equal("[\"off\",\"on\"]", phone.Next("addWidgets")["widgets"][1]["images"].ToString(Newtonsoft.Json.Formatting.None));

                text.Move(new Point(1, 2));
                text.Resize(new Point(3, 1));
                text.Text = "hi";
                text.Visible = false;
                text.VAlign = TextBoxWidget.VerticalAlignment.Top;
                text.HAlign = TextBoxWidget.HorizontalAlignment.Center;
                text.Color = Color.Red;
                text.Bold = true;
                text.Italic = true;
                text.Size = -3f;
                lamp.State = 5;
                lamp.Visible = false;
                stick.Visible = false;
                var updates = new JObject();
                // Thirteen changes above each send one updateWidgets item. Merging them and
                // dropping type and name leaves one field set, ordered by first appearance. The
                // three visible changes collapse into one key.
                for (int i = 0; i < 13; i++)
                {
                    updates.Merge(phone.Next("updateWidgets")["widgets"][0]);
                    updates.Remove("type");
                    updates.Remove("name");
                }

                // HAlign Center goes out as "middle", the colour as RGBA, the size of -3 is
                // clamped to 0.0 and state 5 to 1, the last index of two images.
                Assert.Equal(
                    "{\"x\":1,\"y\":2,\"width\":3,\"height\":1,\"text\":\"hi\",\"visible\":false,\"vAlign\":\"top\",\"hAlign\":\"middle\","
                    + "\"textColour\":[255,0,0,255],\"textBold\":true,\"textItalic\":true,\"textSize\":0.0,\"state\":1}",
                    updates.ToString(Newtonsoft.Json.Formatting.None));
                Assert.Equal(0f, text.Size);
                // A negative state is clamped to 0, the first image.
                lamp.State = -2;
                Assert.Equal(0, lamp.State);
            }
        }

        [Fact]
        public void RaisesButtonPressedOnceForItsRelease()
        {
            using (var phone = new Phone())
            {
                var button = new SimpleButtonWidget(Point.Zero, Size, "fire", phone.Device);
                var other = new SimpleButtonWidget(Point.Zero, Size, "other", phone.Device);
                var text = new TextBoxWidget(Point.Zero, Size, "label", phone.Device);
                int presses = 0;
                button.ButtonPressedEvent += (sender, args) =>
                    {
                        presses++;
                        Assert.Same(button, args.SimpleButton);
                        text.Text = "pressed";
                    };
                // A press alone does not raise the event, and a release from another button does
                // not either. Only the release of "fire" raises it, once.
                phone.Device.Initialise(new Point(4, 3), new Widget[] { button, other, text });
                phone.Send("{\"source\":\"fire\",\"event\":\"button_pressed\"}");
                phone.Send("{\"source\":\"other\",\"event\":\"button_released\"}");
                phone.Send("{\"source\":\"fire\",\"event\":\"button_released\"}");
                // The handler sets the text, so reading this update proves it ran before presses
                // is checked.
                Assert.Equal("pressed", (string)phone.Next("updateWidgets")["widgets"][0]["text"]);
                Assert.Equal(1, presses);
            }
        }

        [Fact]
        public void FollowsTheAnalogStick()
        {
            using (var phone = new Phone())
            {
                var stick = new AnalogStickWidget(Point.Zero, Size, "stick", phone.Device);
                phone.Device.Initialise(new Point(4, 3), new Widget[] { stick });
                stick.Activate();
                // Activate sends startSensor with the stick's name.
                Assert.Equal("stick", (string)phone.Next("startSensor")["names"][0]);
                Assert.True(stick.Active);
                // Stick input comes by UDP as a JSON array of source and info items. X and Y
                // arrive in one datagram, so waiting on Y is enough before checking X.
                phone.Udp("[{\"source\":\"stick\",\"info\":{\"x\":0.5,\"y\":-0.25}}]");
                Phone.Wait(() => stick.Y == -0.25f);
                Assert.Equal(0.5f, stick.X);
            }
        }

        [Fact]
        public void SendsGraphicsOnceAndRefusesStaleOnes()
        {
            using (var phone = new Phone())
            using (var bitmap = new Bitmap(2, 2))
            {
                var device = phone.Device;
                // Passing true gives the resize mode "stretch", false gives "scale". The second
                // Activate must not send the graphic again, which Single checks.
                Graphic graphic = device.AddGraphic("ball", true, bitmap);
                graphic.Activate();
                graphic.Activate();
                JObject added = phone.Next("addGraphic")["graphics"].Single().Value<JObject>();
                Assert.Equal("stretch", (string)added["resize"]);
                // Bytes 1 to 3 of a PNG file spell "PNG", so the data is a base64 PNG.
                Assert.Equal("PNG", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String((string)added["data"]), 1, 3));

                var stick = new AnalogStickWidget(Point.Zero, Size, "stick", device);
                device.Initialise(new Point(4, 3), new Widget[] { stick });
                stick.ChangePadImage(graphic);
                Graphic scaled = device.AddGraphic("base", false, bitmap);
                stick.ChangeBaseImage(scaled);

                // An update is packaged when it goes out, so the pad's may carry the base image too.
                var items = new List<JObject>();
                // The base graphic and the widget updates may arrive combined or apart. Every item
                // is kept until both a graphics item and an image_base update have been seen.
                while (!items.Any(item => item["graphics"] != null) || !items.Any(item => item["widgets"] != null && item["widgets"][0]["image_base"] != null))
                {
                    items.Add(phone.Next(item => true));
                }

                Assert.Equal("scale", (string)items.Single(item => item["graphics"] != null)["graphics"][0]["resize"]);
                Assert.Contains(items, item => item["widgets"] != null && (string)item["widgets"][0]["image_pad"] == "ball");

                // Adding another "ball" replaces the old graphic, whose Activate then throws.
                // Removing the new one is expected to throw ArgumentException.
                Graphic replaced = device.AddGraphic("ball", true, bitmap);
                Assert.Throws<InvalidOperationException>(() => graphic.Activate());
                Assert.Throws<ArgumentException>(() => device.RemoveGraphic(replaced));
                // Removing "base" sends removeGraphic and leaves that Graphic unusable.
                device.RemoveGraphic(scaled);
                Assert.Equal("base", (string)phone.Next("removeGraphic")["names"][0]);
                Assert.Throws<InvalidOperationException>(() => scaled.Activate());
            }
        }

        [Fact]
        public void VibratesAndSendsOutput()
        {
            using (var phone = new Phone())
            {
                // forceFeedback is a built-in output, found among Outputs by its identifier.
                var feedback = (ForceFeedback)phone.Device.Outputs.Single(component => component.Identifier == "forceFeedback");
                Assert.Throws<ArgumentException>(() => feedback.Vibrate(-1));
                feedback.Vibrate(2);
                Assert.Equal("{\"message\":\"vibrate\",\"duration\":2}", phone.Next("vibrate").ToString(Newtonsoft.Json.Formatting.None));

                var led = new Led(phone.Device);
                // Led is a widget, so it must be placed before it can send.
                phone.Device.Initialise(new Point(1, 1), new Widget[] { led });
                led.Send(new Dictionary<string, object> { { "on", true } });
                // Output items carry destination and info but no message field, so they are
                // matched by destination.
                JObject output = phone.Next(item => item["destination"] != null);
                Assert.Equal("{\"destination\":\"led\",\"info\":{\"on\":true}}", output.ToString(Newtonsoft.Json.Formatting.None));

                // Output queued while the update thread sends is neither lost nor sent twice.
                for (int i = 0; i < 1000; i++)
                {
                    // Next drops everything up to its match. A duplicate of i would be returned
                    // when i + 1 is asked for, and a lost item would show up as a mismatch or a
                    // timeout.
                    led.Send(new Dictionary<string, object> { { "n", i } });
                }

                for (int i = 0; i < 1000; i++)
                {
                    Assert.Equal(i, (int)phone.Next(item => item["destination"] != null)["info"]["n"]);
                }
            }
        }

        /// <summary>
        /// A test-only widget of type "Led", named "led", that sends whatever dictionary it is
        /// given through the device's Comms as output.
        /// </summary>
        private class Led : Widget, IOutput
        {
            public Led(WidgetBuilderMobileDevice device)
                : base(Point.Zero, Size, "led", device, "Led")
            {
            }

            public void Send(IDictionary<string, object> data)
            {
                this.Comms.SendOutput(this.Identifier, data);
            }
        }
    }
}
