using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SemiconductorDeviceControl;

namespace ScriptUtility
{
    //A script file: one command a line; blank lines and lines starting with // are skipped
    public class Script
    {
        public Script(string filePath)
        {
            ScriptContent = File.ReadAllText(filePath);
            CommandLines = ScriptContent.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("//")).ToList();
            FirstInvalidLine = CommandLines.FirstOrDefault(line => !IsValidCommand(line));
        }

        //The text of the file
        public string ScriptContent { get; private set; }

        //Every command line is a known command with the right arguments
        public bool IsScriptFileValid
        {
            get { return FirstInvalidLine == null; }
        }

        public List<string> CommandLines { get; private set; }

        //The first command line that is not valid; null when all are
        public string FirstInvalidLine { get; private set; }

        public static string[] SplitCommand(string command)
        {
            return command.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        //A known command, the right number of arguments, numbers that parse and a known pin state
        public static bool IsValidCommand(string command)
        {
            string[] words = SplitCommand(command);
            ulong number;
            switch (words.Length == 0 ? "" : words[0].ToLowerInvariant())
            {
                case "writeregister":
                case "writefield":
                    return words.Length == 3 && TryParseNumber(words[2], out number);
                case "readregister":
                case "readfield":
                case "readpin":
                    return words.Length == 2;
                case "writepin":
                    return words.Length == 3 && GetPinStateName(words[2]) != null;
                case "wait":
                    return words.Length == 2 && TryParseNumber(words[1], out number);
                default:
                    return false;
            }
        }

        //A decimal or 0x hexadecimal number
        public static bool TryParseNumber(string text, out ulong number)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return ulong.TryParse(text.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out number);
            }
            return ulong.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number);
        }

        //The pin state's name as the device takes it (High, Low or Term); null when it is none of them
        public static string GetPinStateName(string text)
        {
            return Enum.GetNames(typeof(PinState)).FirstOrDefault(name => string.Equals(name, text, StringComparison.OrdinalIgnoreCase));
        }
    }
}
