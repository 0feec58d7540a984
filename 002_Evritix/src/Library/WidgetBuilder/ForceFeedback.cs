using System.Diagnostics.Contracts;
using Evritix.Library.WidgetBuilder.ProtocolMessages;
namespace Evritix.Library.WidgetBuilder
{
    using System;
    using Evritix.Library.Protocol;

    /// <summary>
    /// Represents a mobile device's haptic feedback outputs.
    /// </summary>
    public class ForceFeedback : IOutput
    {
        /// <summary>
        /// The identifier of this output.
        /// </summary>
        private readonly string identifier;

        /// <summary>
        /// The mobile device this output belongs to.
        /// </summary>
        private readonly MobileDevice mobileDevice;

        /// <summary>
        /// The object used to interact with external communications.
        /// </summary>
        private MobileDeviceCommunications communications;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForceFeedback"/> class.
        /// </summary>
        /// <param name="identifier">
        /// The identifier to use.
        /// </param>
        /// <param name="mobileDevice">
        /// The mobile device this object belongs to.
        /// </param>
        protected internal ForceFeedback(string identifier, MobileDevice mobileDevice)
        {
            // The identifier is not checked here; it must match the output name the phone uses, or
            // messages for this output go nowhere.
            this.identifier = identifier;
            this.mobileDevice = mobileDevice;
        }

        /// <summary>
        /// Gets Communications.
        /// </summary>
        protected MobileDeviceCommunications Communications
        {
            get { return this.communications; }
            private set { this.communications = value; }
        }

        /// <summary>
        /// Gets the identifier that uniquely identifies this <see cref="IOutput"/> object. This
        /// identifier must be the same on the phone to correctly communicate.
        /// </summary>
        public string Identifier
        {
            get { return this.identifier; }
        }

        /// <summary>
        /// Gets the mobile device that this Output is using.
        /// </summary>
        public MobileDevice MobileDevice
        {
            get { return this.mobileDevice; }
        }

        /// <summary>
        /// Sets the object responsible for external communications.
        /// </summary>
        /// <param name="communications">
        /// The object responsible for external communications.
        /// </param>
        public void SetCommunications(MobileDeviceCommunications communications)
        {
            Contract.Requires<ArgumentNullException>(communications != null);

            // Must be called before Vibrate, which dereferences Communications without a null
            // check.
            this.Communications = communications;
        }

        /// <summary>
        /// Vibrates the mobile device for the specified duration.
        /// </summary>
        /// <param name="duration">
        /// The length of time (in seconds) to vibrate for.
        /// </param>
        public void Vibrate(int duration)
        {
            // A duration of zero is accepted and still sends a vibrate message.
            Contract.Requires<ArgumentException>(duration >= 0);
            // The duration is sent as whole seconds; any finer unit needs a different message
            // field.
            this.Communications.SendMessage(new VibrateMessage(duration));
        }
    }
}
