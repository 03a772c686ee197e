/*
 * Checks session creation through the public entry point, which needs a licence, plus the map keys
 * a loaded session reports, destroying a session, and loading with a missing register map.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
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
            // Only the constructor path is taken here. The licence client answers Unlicensed, so
            // creation fails with "is not licensed".
            File.WriteAllText(configPath, TestSession.WriteConfig());

            Exception e = Assert.Throws<Exception>(() => new SemiDeviceControlMain().CreateSemiDeviceControlSession(configPath));
            Assert.Contains("is not licensed", e.Message);

            // A second session leaves the assembly resolve handler attached once
            Assert.Throws<Exception>(() => new SemiDeviceControlMain().CreateSemiDeviceControlSession(configPath));
            // Reads AssemblyLoadContext's private static "AssemblyResolve" event field by
            // reflection. It then counts the handlers that SemiDeviceControlMain declares, which
            // must be exactly one after two creations.
            Delegate resolve = (Delegate)typeof(AssemblyLoadContext).GetField("AssemblyResolve", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Single(resolve.GetInvocationList(), d => d.Method.DeclaringType == typeof(SemiDeviceControlMain));
        }

        [Fact]
        public void Load_GivesTheMapKeys_AndTheSessionCanBeDestroyed()
        {
            SemiDeviceControlSession session = TestSession.Load();

            DeviceStateKeys keys = session.GetDeviceStateKeys();
            // Keys follow the map's order. PinNames lists every DIO in the map, including the
            // unmapped ENABLE.
            Assert.Equal(new[] { "CTRL", "STATUS" }, keys.RegisterUIDs);
            Assert.Equal(new[] { "CTRL_EN", "CTRL_MODE", "STATUS_ALL" }, keys.FieldUIDs);
            Assert.Equal(new[] { "RESET", "ENABLE" }, keys.PinNames);

            new SemiDeviceControlMain().DestroySemiDeviceControlSession(session);
        }

        [Fact]
        public void Load_WithAMissingRegisterMap_Throws()
        {
            // The path names a file that is not there, so the map cannot be read and Load fails
            // with "cannot be parsed".
            string config = TestSession.WriteConfig(registerMapPath: Path.Combine(Path.GetTempPath(), "no-such-map.json"));

            Exception e = Assert.Throws<Exception>(() => TestSession.Load(config));
            Assert.Contains("cannot be parsed", e.Message);
        }
    }
}
