/*
 * Lists the script folder's files and runs a script, or a single command, against the device state
 * layer. Each command is checked, split into words and turned into a register, field or pin call,
 * or a Wait. Only one run may be active at a time, which `running` enforces under `runLock`. A run
 * can be synchronous, or queued as a background task whose failures only reach the log.
 * AbortScript signals `abortEvent`, which the run checks between commands and which also ends a
 * Wait early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommsManager;
using DeviceState;
using ScriptUtility;
using Utilities;
using Utilities.DCMLog;

namespace ScriptInterface
{
    //Lists the scripts of the script folder and runs them, command by command, on the device
    public class ScriptManager
    {
        /// <summary>
        /// May name a folder that does not exist; GetScriptNamesList then reports no scripts.
        /// </summary>
        private string scriptFolder;
        private DeviceStateManager deviceStateManager;
        private CommsManagerModule commsManager;

        /// <summary>
        /// Guards both `running` and the abort check-and-set, so a run cannot start or end while
        /// another caller is testing the flag.
        /// </summary>
        private readonly object runLock = new object();
        private bool running;
        //Set to stop the running script before its next command, and to cut its Wait short
        private readonly ManualResetEvent abortEvent = new ManualResetEvent(false);

        /// <summary>
        /// Stores its arguments as given and checks none of them.
        /// </summary>
        public ScriptManager(string scriptFolderLocation, DeviceStateManager deviceState, CommsManagerModule comms)
        {
            scriptFolder = scriptFolderLocation;
            deviceStateManager = deviceState;
            commsManager = comms;
        }

        //The names of the files in the script folder, sorted
        public List<string> GetScriptNamesList()
        {
            if (!Directory.Exists(scriptFolder))
            {
                return new List<string>();
            }
            // Ordinal ordering puts upper case before lower case, so "Broken.txt", "Long.txt" and
            // "PowerUp.txt" come back in that order.
            return Directory.GetFiles(scriptFolder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToList();
        }

        //The script of that name in the script folder; null when there is none
        public Script GetSelectedScriptObject(string scriptName)
        {
            // The name must match a listed file name exactly, with case counting. The file is read
            // again on each call.
            return GetScriptNamesList().Contains(scriptName) ? new Script(Path.Combine(scriptFolder, scriptName)) : null;
        }

        /// <summary>
        /// The whole file is checked before anything runs, so a script with any invalid line makes
        /// no device call. The message names the first invalid line.
        /// </summary>
        public ScriptResult ExecuteScript(string fileName, bool waitUntilComplete)
        {
            Script script = GetSelectedScriptObject(fileName);
            if (script == null)
            {
                return Failure("Script '" + fileName + "' does not exist in the script folder");
            }
            if (!script.IsScriptFileValid)
            {
                return Failure("Script '" + fileName + "' is not valid at line '" + script.FirstInvalidLine + "'");
            }
            return Run(script.CommandLines, waitUntilComplete);
        }

        /// <summary>
        /// A single command passes the same checks as a script line, then runs as a one-line
        /// script.
        /// </summary>
        public ScriptResult ExecuteScriptCommand(string scriptCommand, bool waitUntilComplete)
        {
            if (!Script.IsValidCommand(scriptCommand))
            {
                return Failure("Script command '" + scriptCommand + "' is not valid");
            }
            return Run(new List<string> { scriptCommand }, waitUntilComplete);
        }

        /// <summary>
        /// A success here only means the abort was signalled. The command in progress still
        /// finishes, and the run stops before its next command or at the end of its Wait.
        /// </summary>
        public ScriptResult AbortScript()
        {
            lock (runLock)
            {
                if (!running)
                {
                    return Failure("No script is running");
                }
                abortEvent.Set();
            }
            return new ScriptResult();
        }

        //Runs the commands at once, or in the background where the result is logged
        private ScriptResult Run(List<string> commands, bool waitUntilComplete)
        {
            // Checking and setting `running` in one locked block means two callers cannot both
            // start a run.
            lock (runLock)
            {
                if (running)
                {
                    return Failure("Another script is running");
                }
                running = true;
                // Clears an abort that was signalled too late to stop the previous run, so that it
                // cannot stop this one.
                abortEvent.Reset();
            }
            if (waitUntilComplete)
            {
                // `running` is cleared by RunCommands' finally block, so it is never left set
                // after a synchronous run.
                return RunCommands(commands);
            }
            // The caller gets success at once. RunCommands catches its own exceptions, so a
            // failure in the task only appears as an Error log entry.
            Task.Run(() =>
            {
                ScriptResult result = RunCommands(commands);
                if (result.ErrorCode != 0)
                {
                    LogManager.AddLog(LogType.Error, result.ErrorMessage);
                }
            });
            return new ScriptResult();
        }

        //Runs the commands in order; the first failing one ends the run
        private ScriptResult RunCommands(List<string> commands)
        {
            try
            {
                foreach (string command in commands)
                {
                    // A zero timeout polls the event without blocking.
                    if (abortEvent.WaitOne(0))
                    {
                        return Failure("The script was aborted before '" + command + "'");
                    }
                    ScriptResult result = RunCommand(command);
                    if (result.ErrorCode != 0)
                    {
                        return result;
                    }
                }
                return new ScriptResult();
            }
            catch (Exception e)
            {
                // An exception from the device layer is logged and also returned, so both the
                // caller and the log see it.
                LogManager.AddLog(LogType.Error, e.Message);
                return Failure(e.Message);
            }
            finally
            {
                // Runs on every return path, including an abort or an exception, so the next Run
                // is never refused.
                lock (runLock)
                {
                    running = false;
                }
            }
        }

        //Runs one valid command on the device; a read is logged
        private ScriptResult RunCommand(string command)
        {
            // Assumes the command already passed Script.IsValidCommand, so the words the switch
            // reads are present.
            string[] words = Script.SplitCommand(command);
            ulong number;
            // Only write and Wait commands use the number. For "writeregister CTRL 0x21" it is 33.
            // For a read or writepin the last word fails to parse, and the unused number stays 0.
            Script.TryParseNumber(words[words.Length - 1], out number);
            Result<string> result;
            switch (words[0].ToLowerInvariant())
            {
                case "writeregister":
                    result = AsText(deviceStateManager.WriteRegisterByName(words[1], number, false));
                    break;
                case "readregister":
                    result = AsText(deviceStateManager.ReadRegisterByName(words[1], false));
                    break;
                case "writefield":
                    result = AsText(deviceStateManager.WriteBitFieldByName(words[1], number, false));
                    break;
                case "readfield":
                    result = AsText(deviceStateManager.ReadBitFieldbyName(words[1], false));
                    break;
                case "writepin":
                    // GetPinStateName maps any casing, such as "high", to the enum's own spelling,
                    // "High".
                    result = deviceStateManager.WriteToDIOPin(words[1], Script.GetPinStateName(words[2]), false);
                    break;
                case "readpin":
                    result = deviceStateManager.ReadFromDIOPin(words[1], false);
                    break;
                // Only "wait" can reach this branch after validation. "Wait 60000" blocks for a
                // minute unless the abort event is set first. A cut-short Wait still succeeds
                // here, and the loop's next check reports the abort.
                default:
                    //Wait, cut short by an abort
                    abortEvent.WaitOne(TimeSpan.FromMilliseconds(number));
                    result = new Result<string>();
                    break;
            }
            if (result.errorCode != 0)
            {
                return Failure("Command '" + command + "' failed: " + result.errorMessage);
            }
            // A read logs its value as its last step. "ReadRegister CTRL" with 0x21 on the device
            // logs "CTRL = 0x21", while a pin read logs the device's pin text.
            if (words[0].StartsWith("read", StringComparison.OrdinalIgnoreCase))
            {
                LogManager.AddLog(LogType.Info, words[1] + " = " + result.value);
            }
            return new ScriptResult();
        }

        //A register or field result with its value as hexadecimal text
        private static Result<string> AsText(Result<ulong[]> result)
        {
            // Only the first element of the value array is used. 33 becomes "0x21", in upper case
            // with no padding.
            return new Result<string>() { errorCode = result.errorCode, errorMessage = result.errorMessage, value = result.errorCode == 0 ? "0x" + result.value[0].ToString("X") : null };
        }

        private static ScriptResult Failure(string message)
        {
            // Every failure made in this class uses error code -1.
            return new ScriptResult() { ErrorCode = -1, ErrorMessage = message };
        }
    }
}
