namespace SemiconductorDeviceControl
{
    /// <summary>
    /// Structure to hold the register, field and pin keys of a device.
    /// </summary>
    public struct DeviceStateKeys
    {
        /// <summary>
        /// A list of register names.
        /// </summary>
        public string[] RegisterUIDs;

        /// <summary>
        /// A list of field names.
        /// </summary>
        public string[] FieldUIDs;

        /// <summary>
        /// A list of pin names.
        /// </summary>
        public string[] PinNames;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="registerUIDs"></param>
        /// <param name="fieldUIDs"></param>
        /// <param name="pinNames"></param>
        public DeviceStateKeys(string[] registerUIDs, string[] fieldUIDs, string[] pinNames)
        {
            // The arrays are kept by reference, not copied; later changes through the caller's
            // arrays show up here. Null arrays are accepted as given.
            RegisterUIDs = registerUIDs;
            FieldUIDs = fieldUIDs;
            PinNames = pinNames;
        }
    }
}
