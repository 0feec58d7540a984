// One short example of the library's use: a phone that connects gets a button, a text box and an
// analog stick; each press of the button shows the stick's position, vibrates the phone and
// starts the phone's other sensors. Enter stops listening, ends the phones and ends the program.
namespace Evritix.Example
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Evritix.Library;
    using Evritix.Library.WidgetBuilder;
    using Evritix.Library.WidgetBuilder.Widgets;
    using Evritix.WidgetBuilder;
    using Evritix.WidgetBuilder.Widgets;

    internal static class Program
    {
        private static void Main()
        {
            Bindings.Bind<MobileDevice, WidgetBuilderMobileDevice>();
            Bindings.Bind<ILogger, ConsoleLogger>();
            var manager = new MobileDeviceConnectionManager();
            var devices = new List<MobileDevice>();
            manager.NewMobileDeviceConnection += (sender, args) =>
                {
                    var device = (WidgetBuilderMobileDevice)args.MobileDevice;
                    devices.Add(device);
                    var button = new SimpleButtonWidget(new Point(0, 0), new Point(2, 1), "fire", device);
                    var text = new TextBoxWidget(new Point(2, 0), new Point(2, 1), "label", device);
                    var stick = new AnalogStickWidget(new Point(0, 1), new Point(2, 2), "stick", device);
                    button.ButtonPressedEvent += (buttonSender, buttonArgs) =>
                        {
                            text.Text = "X " + stick.X + ", Y " + stick.Y;
                            device.Outputs.OfType<ForceFeedback>().Single().Vibrate(1);
                            foreach (ISensor sensor in device.Sensors.Where(sensor => !sensor.Active).ToList())
                            {
                                Console.WriteLine("Starting sensor " + sensor.Identifier + " (" + sensor.GetType().Name + ")");
                                sensor.Activate();
                            }
                        };
                    device.MobileDeviceDisconnected += (deviceSender, deviceArgs) => Console.WriteLine("The phone left.");
                    device.Initialise(new Point(4, 3), new Widget[] { button, text, stick });
                    stick.Activate();
                };

            manager.BeginListening();
            Console.WriteLine("Listening on port 58008; press Enter to stop.");
            Console.ReadLine();
            manager.StopListening();
            foreach (MobileDevice device in devices.Where(device => device.Active))
            {
                device.Disconnect();
            }
        }
    }
}
