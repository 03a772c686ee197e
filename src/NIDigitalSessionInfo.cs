namespace SemiconductorDeviceControl
{
    /// <summary>
    /// Contains information about a particular NI-Digital session; used by help functions inside the various Device classes
    /// </summary>
    public struct NIDigitalSessionInfo
    {
        /// <summary>
        /// Name of the resource associated with this session
        /// </summary>
        public string ResourceName;

        /// <summary>
        /// ID of this NI-Digital session
        /// </summary>
        public string SessionID;
    }
}
