namespace Evritix.Library.Sensors
{
    #region Using Directives

    using Evritix.Library.Messages;

    #endregion

    /// <summary>
    /// Sends start and stop requests for a sensor to the phone; local sensor state is left
    /// unchanged here.
    /// </summary>
    public static class SensorHelper
    {
        #region Public Methods
        /// <summary>
        ///   Sends a message to the phone asking it to activate a sensor.
        /// </summary>
        /// <param name="sensor">The sensor to be activated.</param>
        /// <param name="mobileDevice">The <see cref="MobileDevice" /> containing the sensor.</param>
        public static void ActivateSensor(ISensor sensor, MobileDevice mobileDevice)
        {
            mobileDevice.SendMessage(new StartSensorMessage(sensor));
        }

        /// <summary>
        ///   Sends a message to the phone asking it to deactivate a sensor.
        /// </summary>
        /// <param name="sensor">The sensor to be deactivated.</param>
        /// <param name="mobileDevice">The <see cref="MobileDevice" /> containing the sensor.</param>
        public static void DeactivateSensor(ISensor sensor, MobileDevice mobileDevice)
        {
            mobileDevice.SendMessage(new StopSensorMessage(sensor));
        }
        #endregion
    }
}
