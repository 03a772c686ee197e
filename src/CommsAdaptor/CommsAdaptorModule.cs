/*
 * Wraps one interface's deserialized configuration: any settings or protocol lists missing from
 * the JSON are replaced with empty ones, and each protocol is linked back to this module so its
 * register calls reach this module's instrument. OpenSession builds the instrument from the
 * "Resource Name" setting and records a session ID. GetOpenInstrument, which pin access and the
 * protocols both use, fails until OpenSession has run, and CloseSession clears the ID again.
 * Dynamic settings are updated by name, and the call returns the names it could not apply, each
 * with a reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommsManager;
using Instruments;
using Utilities;

namespace CommsAdaptor
{
    //One configured interface: its settings, its protocols and the instrument on its resource name
    public class CommsAdaptorModule
    {
        private const string resourceNameSettingName = "Resource Name";

        private InterfaceConfiguration configuration;
        private Instrument instrument;
        private string sessionID;

        public CommsAdaptorModule(InterfaceConfiguration interfaceConfiguration)
        {
            configuration = interfaceConfiguration;
            // Lists absent from the JSON stay null after deserialization, so they are replaced
            // here; the FirstOrDefault lookups and foreach loops below rely on non-null lists.
            configuration.Settings = configuration.Settings ?? new List<SettingsInformation>();
            configuration.DynamicSettings = configuration.DynamicSettings ?? new List<SettingsInformation>();
            configuration.Protocols = configuration.Protocols ?? new List<CommsProtocol>();
            foreach (CommsProtocol protocol in configuration.Protocols)
            {
                // The back-reference is not a data member, so deserialization never sets it;
                // without it, CommsProtocol.ReadRegister and WriteRegister would dereference null.
                protocol.CommsAdaptor = this;
                protocol.DynamicSettings = protocol.DynamicSettings ?? new List<SettingsInformation>();
            }
        }

        //Opens a session on the instrument named by the "Resource Name" setting
        internal void OpenSession()
        {
            SettingsInformation resourceName = configuration.Settings.FirstOrDefault(s => s.Name == resourceNameSettingName);
            // A missing setting and an empty value are both rejected before any instrument is
            // made.
            if (resourceName == null || string.IsNullOrEmpty(resourceName.Value))
            {
                throw new Exception("Interface '" + configuration.Name + "' cannot be started: it has no '" + resourceNameSettingName + "' setting");
            }
            // The instrument is created on the first open only; later opens after a stop reuse it
            // with the resource name it was made with.
            if (instrument == null)
            {
                instrument = new Instrument(resourceName.Value);
            }
            // A non-null sessionID is what marks this module as open for GetOpenInstrument and
            // CloseSession.
            sessionID = instrument.Open();
        }

        internal void CloseSession()
        {
            // Closing before any open, or closing twice, does nothing because sessionID is null
            // then.
            if (sessionID != null)
            {
                instrument.Close();
                sessionID = null;
            }
        }

        //The instrument of the open session
        internal Instrument GetOpenInstrument()
        {
            if (sessionID == null)
            {
                throw new Exception("Interface '" + configuration.Name + "' has no open session");
            }
            return instrument;
        }

        public string GetInterfaceType()
        {
            return configuration.Type;
        }

        //The settings of this interface
        public IList<SettingsInformation> GetInterfaceSettings(string interfaceName)
        {
            return configuration.Settings;
        }

        //The ID of the open session; null when closed
        public string GetInterfaceSessionID()
        {
            return sessionID;
        }

        public IList<SettingsInformation> GetInterfaceDynamicSettings()
        {
            return configuration.DynamicSettings;
        }

        public IDictionary<string, string> UpdateAndValidateInterfaceDynamicSettings(Dictionary<string, string> updatedSettings)
        {
            return UpdateSettings(configuration.DynamicSettings, updatedSettings);
        }

        public IDictionary<string, string> UpdateAndValidateProtocolDynamicSettings(string protocolName, Dictionary<string, string> updatedSettings)
        {
            // An unknown protocol gives an empty list, so every requested name comes back as
            // "Setting does not exist" instead of an exception.
            return UpdateSettings(GetProtocolDynamicSettings(protocolName) ?? new List<SettingsInformation>(), updatedSettings);
        }

        //The protocol of that name; null when none
        public object GetExistingProtocolObject(string protocolName)
        {
            // Matching is by exact name and the first match wins. The result is typed as object,
            // so callers such as GetProtocolDynamicSettings cast it back to CommsProtocol.
            return configuration.Protocols.FirstOrDefault(p => p.Name == protocolName);
        }

        //The dynamic settings of the protocol; null when there is no such protocol
        public IList<SettingsInformation> GetProtocolDynamicSettings(string protocolName)
        {
            CommsProtocol protocol = (CommsProtocol)GetExistingProtocolObject(protocolName);
            return protocol == null ? null : protocol.DynamicSettings;
        }

        public string ReadPin(string channel)
        {
            // Pin access fails with the "no open session" exception until OpenSession has
            // succeeded.
            return GetOpenInstrument().ReadPin(channel);
        }

        public void WritePin(string channel, string state)
        {
            GetOpenInstrument().WritePin(channel, state);
        }

        //Gives each named setting its new value; one that does not exist or is disabled is left as it
        //was and comes back with its status
        private static IDictionary<string, string> UpdateSettings(IList<SettingsInformation> settings, Dictionary<string, string> updatedSettings)
        {
            // An empty result means every setting was applied. For example, with A enabled and B
            // disabled, the updates {A:"1", B:"2", C:"3"} set A to "1" and return {B: "Setting is
            // disabled", C: "Setting does not exist"}.
            Dictionary<string, string> failedSettings = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> updatedSetting in updatedSettings)
            {
                SettingsInformation setting = settings.FirstOrDefault(s => s.Name == updatedSetting.Key);
                if (setting == null)
                {
                    failedSettings[updatedSetting.Key] = "Setting does not exist";
                }
                else if (setting.Disable)
                {
                    failedSettings[updatedSetting.Key] = "Setting is disabled";
                }
                else
                {
                    // The value string is stored as given; nothing here checks its content.
                    setting.Value = updatedSetting.Value;
                }
            }
            return failedSettings;
        }
    }
}
