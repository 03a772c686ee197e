/*
 * Runs TestSession's three scripts through the session. It checks listing, content, validation,
 * synchronous runs, single commands and aborting a background run.
 */
using System;
using System.Linq;
using System.Threading;
using SemiconductorDeviceControl;
using Xunit;

namespace SemiDeviceControl.Tests
{
    public class ScriptTests
    {
        private readonly SemiDeviceControlSession session = TestSession.Load();

        [Fact]
        public void Scripts_AreListedCheckedAndRun()
        {
            Assert.Equal(new[] { "Broken.txt", "Long.txt", "PowerUp.txt" }, session.GetScriptFileName());
            ScriptDetail powerUp = session.GetScriptString("PowerUp.txt");
            Assert.True(powerUp.IsScriptValid);
            // ScriptContent is the file's full text, including its comment line and its blank
            // line.
            Assert.Equal(TestSession.PowerUpScript, powerUp.ScriptContent);
            Assert.False(session.GetScriptString("Broken.txt").IsScriptValid);

            session.Start();
            // The lowercase "writeregister" is accepted. The final ReadRegister leaves "CTRL =
            // 0x21" as the newest log entry.
            session.ExecuteScript("PowerUp.txt");
            Assert.Equal(0x21UL, session.ReadRegisterByName_Device("CTRL"));
            Assert.Equal(PinState.High, session.ReadPinState("RESET"));
            string[,] logs = session.GetLogs();
            Assert.Equal("CTRL = 0x21", logs[logs.GetLength(0) - 1, 2]);

            // "twelve" is not a number, so the script is refused and its error quotes that line.
            Exception e = Assert.Throws<Exception>(() => session.ExecuteScript("Broken.txt"));
            Assert.Contains("WriteRegister CTRL twelve", e.Message);

            // STATUS_ALL spans the whole of STATUS, so the register holds 9.
            session.ExecuteScriptCommand("WriteField STATUS_ALL 9");
            Assert.Equal(9UL, session.ReadRegisterByName_Device("STATUS"));
        }

        [Fact]
        public void AbortScript_StopsARunningScript()
        {
            session.Start();
            // Long.txt starts with a 60-second Wait. The abort ends that Wait, and the check
            // before "WriteRegister STATUS 1" stops the run, so STATUS stays 0.
            session.ExecuteScript("Long.txt", false);
            session.AbortScript();

            // The run ends well before its minute-long Wait would have
            Assert.True(SpinWait.SpinUntil(() => { try { session.ExecuteScriptCommand("ReadRegister STATUS"); return true; } catch (Exception) { return false; } }, 5000));
            Assert.Equal(0UL, session.ReadRegisterByName_Device("STATUS"));
            // Once the run is over, there is nothing left to abort.
            Assert.Throws<Exception>(() => session.AbortScript());
        }
    }
}
