namespace SemiconductorDeviceControl
{
    /// <summary>
    /// Represents information about a certain DC device interface
    /// </summary>
    public struct InterfaceInfo
    {
        /// <summary>
        /// The device interface's user-friendly name
        /// </summary>
        public string Name;

        /// <summary>
        /// The device interface's type name
        /// </summary>
        public string Type;
    }
}
