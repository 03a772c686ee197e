using System;
using System.IO;
using SemiconductorDeviceControl;
using Xunit;

namespace SemiDeviceControl.Tests
{
    public class SessionTests
    {
        [Fact]
        public void CreateSession_IsRefusedWithoutALicence()
        {
            string configPath = Path.GetTempFileName();
            File.WriteAllText(configPath, TestSession.WriteConfig());

            Exception e = Assert.Throws<Exception>(() => new SemiDeviceControlMain().CreateSemiDeviceControlSession(configPath));
            Assert.Contains("is not licensed", e.Message);
        }

        [Fact]
        public void Load_GivesTheMapKeys_AndTheSessionCanBeDestroyed()
        {
            SemiDeviceControlSession session = TestSession.Load();

            DeviceStateKeys keys = session.GetDeviceStateKeys();
            Assert.Equal(new[] { "CTRL", "STATUS" }, keys.RegisterUIDs);
            Assert.Equal(new[] { "CTRL_EN", "CTRL_MODE", "STATUS_ALL" }, keys.FieldUIDs);
            Assert.Equal(new[] { "RESET", "ENABLE" }, keys.PinNames);

            new SemiDeviceControlMain().DestroySemiDeviceControlSession(session);
        }

        [Fact]
        public void Load_WithAMissingRegisterMap_Throws()
        {
            string config = TestSession.WriteConfig(registerMapPath: Path.Combine(Path.GetTempPath(), "no-such-map.json"));

            Exception e = Assert.Throws<Exception>(() => TestSession.Load(config));
            Assert.Contains("cannot be parsed", e.Message);
        }
    }
}
