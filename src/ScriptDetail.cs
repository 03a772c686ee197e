namespace SemiconductorDeviceControl
{
    /// <summary>
    /// Contains information about a particular script file on disk: used by help functions inside the various Device classes
    /// </summary>
    public struct ScriptDetail
    {
        /// <summary>
        /// Whether the script is valid
        /// </summary>
        public bool IsScriptValid;

        /// <summary>
        /// Content of the script
        /// </summary>
        public string ScriptContent;
    }
}
