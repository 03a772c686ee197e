namespace SemiconductorDeviceControl
{
    /// <summary>
    /// Assoctiates the unique ID string of a Register to its address.
    /// </summary>
    public struct RegisterAddressInfo
    {
        /// <summary>
        /// Unique string associated with the particular register
        /// </summary>
        public string UniqueID;

        /// <summary>
        /// 64-bit unsigned integer that specifies the register's address
        /// </summary>
        public ulong Address;
    }
}
