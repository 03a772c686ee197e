/*
 * Builds the test fixtures. Each call writes its own folder with a register map and three scripts,
 * then produces a session config that points at them. Load makes a session without running its
 * constructor: it sets the licence client by reflection and then calls the session's own Load.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using NationalInstruments.LicenseManagement.Sdk;
using SemiconductorDeviceControl;
using Xunit;

// The log list is shared by all sessions, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SemiDeviceControl.Tests
{
    // Writes a register map, a script folder and a session config into a new temporary folder, and
    // makes sessions from them behind the licence check
    internal static class TestSession
    {
        /// <summary>
        /// One IP block, PMIC, with one group, Control. It holds CTRL at 16 (default 5, fields
        /// CTRL_EN and CTRL_MODE) and STATUS at 17 (one 64-bit field). RESET and ENABLE are its
        /// DIOs.
        /// </summary>
        public const string RegisterMap = """
            { "IPBlocks": [ { "Name": "PMIC", "RegisterGroups": [ { "Name": "Control", "Registers": [
                { "Name": "CTRL", "Address": 16, "DefaultValue": 5, "Fields": [
                    { "Name": "CTRL_EN", "StartBit": 0, "Width": 1,
                      "ValueDefinitions": [ { "Name": "Off", "Value": 0 }, { "Name": "On", "Value": 1 } ] },
                    { "Name": "CTRL_MODE", "StartBit": 4, "Width": 3, "ValueDefinitions": [] } ] },
                { "Name": "STATUS", "Address": 17, "DefaultValue": 0, "Fields": [
                    { "Name": "STATUS_ALL", "StartBit": 0, "Width": 64, "ValueDefinitions": [] } ] } ] } ] } ],
              "DIOs": [ "RESET", "ENABLE" ] }
            """;

        /// <summary>
        /// Timeout and Mode have Disable true, so the tests can check refused settings. Only RESET
        /// has a DIO mapping, on channel 3.
        /// </summary>
        public const string HardwareConfig = """
            { "Interfaces": [ { "Name": "Digital1", "Type": "Digital Pattern",
                "Settings": [ { "Name": "Resource Name", "Value": "SIM1", "Disable": false } ],
                "DynamicSettings": [ { "Name": "Voltage Level", "Value": "1.8", "Disable": false },
                                     { "Name": "Timeout", "Value": "10", "Disable": true } ],
                "Protocols": [ { "Name": "SPI", "DynamicSettings": [ { "Name": "Clock Rate", "Value": "1000000", "Disable": false },
                                                                     { "Name": "Mode", "Value": "0", "Disable": true } ] } ] } ],
              "RegisterMappings": [ { "IPBlockName": "PMIC", "RegisterGroupName": "Control", "InterfaceProtocolMapping": "Digital1/SPI" } ],
              "DIOMappings": [ { "DIOName": "RESET", "InterfaceDIOMapping": "Digital1", "ChannelNumber": "3" } ] }
            """;

        /// <summary>
        /// Holds a comment line, a blank line and a lowercase command, so it exercises Script's
        /// skipping rules and the case-insensitive command names.
        /// </summary>
        public const string PowerUpScript = "// Powers the PMIC up\nWritePin RESET High\n\nwriteregister CTRL 0x21\nReadRegister CTRL\n";

        // Returns the session config's text; registerMapPath replaces the written map's path
        public static string WriteConfig(string hardwareConfig = HardwareConfig, string registerMapPath = null)
        {
            // A random folder per call keeps each session's files apart.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string scriptFolder = Path.Combine(folder, "scripts");
            Directory.CreateDirectory(scriptFolder);
            File.WriteAllText(Path.Combine(folder, "map.json"), RegisterMap);
            File.WriteAllText(Path.Combine(scriptFolder, "PowerUp.txt"), PowerUpScript);
            // Broken.txt's first line is valid and its second is not. Long.txt waits 60000 ms
            // before writing STATUS.
            File.WriteAllText(Path.Combine(scriptFolder, "Broken.txt"), "ReadRegister CTRL\nWriteRegister CTRL twelve\n");
            File.WriteAllText(Path.Combine(scriptFolder, "Long.txt"), "Wait 60000\nWriteRegister STATUS 1\n");

            // Uses the parser's own serialisation, so the config has the shape Load expects.
            return new DCMConfiguratoinParser().ConvertCurrentConfigObjectToJSON(new DCMConfiguratoinParser.ActiveConfigDetails
            {
                ActiveRegisterMap = new DCMConfiguratoinParser.RegisterMapDetails { FilePath = registerMapPath ?? Path.Combine(folder, "map.json") },
                ActiveHardwareConfig = new DCMConfiguratoinParser.HardwareConfigDetails { ConfigString = hardwareConfig },
                ScriptFolderLocation = scriptFolder
            });
        }

        // A session as the constructor makes it once the licence check has passed
        public static SemiDeviceControlSession Load(string config)
        {
            // GetUninitializedObject runs neither the constructor nor any field initializer. Every
            // field stays at its default until Load fills it.
            SemiDeviceControlSession session = (SemiDeviceControlSession)RuntimeHelpers.GetUninitializedObject(typeof(SemiDeviceControlSession));
            // The private field name must match the session's field. If it does not, GetField
            // returns null and this line throws NullReferenceException.
            typeof(SemiDeviceControlSession).GetField("licenseClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(session, new Client());
            session.Load(config);
            return session;
        }

        public static SemiDeviceControlSession Load()
        {
            return Load(WriteConfig());
        }
    }
}
