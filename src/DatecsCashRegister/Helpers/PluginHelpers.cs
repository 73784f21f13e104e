/*
 * Adds debug logging to ILog and a helper that pulls a method name out of a compiler-style member
 * name. The object overload serializes data to JSON and prefixes the caller's member, file name
 * and line. It then passes the message to the string overload, which writes it at Info level only
 * while DebugMode is true.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.DatecsCashRegister.Helpers
{
    internal static class PluginHelpers
    {
        //Consol enable debug mode
        public static bool DebugMode = true;

        /// <summary>
        /// Ignore skips properties that point back to an object already being serialized, so cyclic
        /// graphs produce output instead of throwing.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        internal static void Debug(this ILog log, object data,
            [CallerMemberName] string memberName = "", [CallerLineNumber] long LineNumber = 0,
            [CallerFilePath] string filename = "")
        {
            // Serialization runs before DebugMode is checked, so its cost is paid even when
            // nothing is logged.
            string Msg = JsonConvert.SerializeObject(data, jsonSerializerSettings);
            // Path.GetFileName keeps only the file name from the full caller path.
            Debug(log, $"{memberName} (file:{Path.GetFileName(filename)} , line {LineNumber}) ::\n{Msg}");
        }

        //Pattern for replace method name
        private static string Pattern => "<(.*?)>";

        //Replace method name from CallMemberName
        //<SettingsLoad>l__initb_CashRegister_this
        internal static string GetMethodName(this string funcName)
        {
            string replace = funcName;

            //math pattern model for src method
            System.Text.RegularExpressions.Match metod =
                System.Text.RegularExpressions.Regex.Match(replace, Pattern);
            // The lazy pattern takes the text inside the first pair of angle brackets; without a
            // match, the input is returned unchanged.
            if (metod.Success)
                replace = metod.Groups[1].Value;

            return replace;
        }

        public static void Debug(this ILog log, string text)
        {
            // DebugMode is a mutable public static, so changing it switches debug output for every
            // caller at once.
            if (DebugMode)
                log.Info("(DEBUG) " + text);
        }
    }
}
