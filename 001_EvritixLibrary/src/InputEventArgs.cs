using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace Evritix.Library
{
    /// <summary>
    /// Contains info for a particular mobiledevice event
    /// </summary>
    public class InputEventArgs : MobileDeviceEventArgs
    {
        private readonly IInput input;

        /// <summary>
        /// Only the library creates these; input is stored as given, with no null check.
        /// </summary>
        internal InputEventArgs(MobileDevice mb, IInput input)
            : base(mb)
        {
            this.input = input;
        }

        /// <summary>
        /// Gets the associated input.
        /// </summary>
        public IInput Input { get {return input;} }
    }
}
