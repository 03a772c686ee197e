/*
 * Checks that Start opens the configured interface and that register traffic reaches the
 * instrument. It also checks how interface and protocol dynamic settings are read, written and
 * refused. xUnit makes a new instance for each test, so each test gets its own session and
 * temporary folder.
 */
using System;
using System.Collections.Generic;
using CommsAdaptor;
using SemiconductorDeviceControl;
using Xunit;

namespace SemiDeviceControl.Tests
{
    public class CommsTests
    {
        private readonly SemiDeviceControlSession session = TestSession.Load();

        [Fact]
        public void Start_OpensTheInterfaces_AndRegistersReachTheInstrument()
        {
            session.Start();

            // The config defines the single interface "Digital1", whose "Resource Name" setting is
            // "SIM1".
            InterfaceInfo details = Assert.Single(session.GetInterfaceDetails());
            Assert.Equal("Digital1", details.Name);
            Assert.Equal("Digital Pattern", details.Type);
            NIDigitalSessionInfo sessionInfo = session.GetInterfaceSessionID("Digital1");
            Assert.Equal("SIM1", sessionInfo.ResourceName);
            Assert.False(string.IsNullOrEmpty(sessionInfo.SessionID));

            // CTRL sits at address 16 in block PMIC, whose Control group is mapped to
            // "Digital1/SPI". The protocol therefore reads back 0x33 at ("PMIC", 16).
            session.WriteRegisterByName_Device("CTRL", 0x33);
            CommsProtocol protocol = (CommsProtocol)session.GetProtocolSession("Digital1", "SPI");
            Assert.Equal(0x33UL, protocol.ReadRegister("PMIC", 16));
            Assert.Equal(0x33UL, session.ReadRegisterByName_Device("CTRL"));
        }

        [Fact]
        public void Start_WithoutAResourceName_Throws()
        {
            // Renames the setting's key, so the interface has no "Resource Name", and Start's
            // error names the missing setting.
            SemiDeviceControlSession unnamed = TestSession.Load(TestSession.WriteConfig(TestSession.HardwareConfig.Replace("\"Resource Name\"", "\"Other\"")));

            Exception e = Assert.Throws<Exception>(() => unnamed.Start());
            Assert.Contains("Resource Name", e.Message);
        }

        [Fact]
        public void InterfaceDynamicSettings()
        {
            // "Voltage Level" is enabled and can be set. "Timeout" has Disable true, so setting it
            // throws, as do an unknown setting name and an unknown interface.
            session.SetInterfaceDynamicSetting("Digital1", "Voltage Level", "3.3");
            Assert.Equal("3.3", session.GetInterfaceDynamicSetting("Digital1", "Voltage Level"));

            Assert.Throws<Exception>(() => session.SetInterfaceDynamicSetting("Digital1", "Timeout", "20"));
            Assert.Throws<Exception>(() => session.SetInterfaceDynamicSetting("Digital1", "No Such Setting", "1"));
            Assert.Throws<Exception>(() => session.GetInterfaceDynamicSetting("Digital9", "Voltage Level"));
        }

        [Fact]
        public void ProtocolDynamicSettings()
        {
            Assert.Equal("SPI", Assert.IsType<CommsProtocol>(session.GetProtocolSession("Digital1", "SPI")).Name);

            session.SetProtocolDynamicSetting("Digital1", "SPI", "Clock Rate", "2000");
            Assert.Equal("2000", session.GetProtocolDynamicSetting("Digital1", "SPI", "Clock Rate"));

            // The bulk setter does not throw. It returns the names it refused, in the given order.
            // "Clock Rate" is applied as "5", "No Such Setting" is unknown, and "Mode" is
            // disabled, so it keeps "0".
            IDictionary<string, string> status = session.SetProtocolDynamicSettings("Digital1", "SPI",
                new Dictionary<string, string> { { "Clock Rate", "5" }, { "No Such Setting", "1" }, { "Mode", "3" } });
            Assert.Equal(new[] { "No Such Setting", "Mode" }, status.Keys);
            Assert.Equal("5", session.GetProtocolDynamicSetting("Digital1", "SPI", "Clock Rate"));
            Assert.Equal("0", session.GetProtocolDynamicSetting("Digital1", "SPI", "Mode"));
        }
    }
}
