namespace SemiconductorDeviceControl
{
    /// <summary>
    /// Represents the definition of a mapping of display values to actual field values
    /// </summary>
    public struct FieldValueDefinitionInfo
    {
        /// <summary>
        /// A array of "pretty-printed" string-type equivalents of the enum values
        /// </summary>
        public string[] DisplayValues;

        /// <summary>
        /// The actual enum values, as unsigned 64-bit integers
        /// </summary>
        public ulong[] Values;

        /// <summary>
        /// The number of elements in the "DisplayValues" and "Values" arrays
        /// </summary>
        public int Size;
    }
}
