namespace SemiconductorDeviceControl
{
    /// <summary>
    /// Defines the states that certain Device pins can be in, to facilitate
    /// a generic way of dealing with multiple types of Devices
    /// </summary>
    public enum PinState
    {
        /// <summary>Device pin is low (0)</summary>
        Low = 0,

        /// <summary>Device pin is high (1)</summary>
        High = 1,

        /// <summary>Device pin is undriven / unused / hi-Z</summary>
        Term = 2
    }
}
