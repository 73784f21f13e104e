/*
 * Builds the text lines printed after a cheque. Prepayment lines from PluginPaymentHelps come
 * first, only when the task has a prepayment. They are followed by the value of each child element
 * of the task's TextAfterCheque markup. It also converts the children of any XElement into trimmed
 * lines.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Brarovo.Front.Api.Data.Device.Tasks;
using Newtonsoft.Json;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers;

namespace Brarovo.Front.Api.DatecsCashRegister.Helpers
{
    internal static class PrintHelpers
    {
        /// <summary>
        /// Footer lines, preceded by the prepayment lines if there are any
        /// </summary>
        /// <param name="chequeTask"></param>
        /// <returns></returns>
        internal static IEnumerable<string> GetFooterWithPrepayments(ChequeTask chequeTask)
        {
            // GetFooter returns null when TextAfterCheque or its Markup is null, so the coalesce
            // keeps Concat from throwing. Both helpers are called now, but the footer Select runs
            // only when the result is enumerated.
            return GetPrepaymentsStrings(chequeTask).Concat(GetFooter(chequeTask) ?? Enumerable.Empty<string>());
        }

        /// <summary>
        /// Prepayment lines
        /// </summary>
        /// <param name="chequeTask"></param>
        /// <returns></returns>
        private static IEnumerable<string> GetPrepaymentsStrings(ChequeTask chequeTask)
        {
            // Without a prepayment the task's payments are not listed at all.
            if (!PluginPaymentHelps.IsTherePrepayment(chequeTask))
            {
                return Enumerable.Empty<string>();
            }

            return PluginPaymentHelps.GetPaymentsStr(chequeTask);
        }

        internal static IEnumerable<string> GetFooter(ChequeTask chequeTask)
        {
            PluginContext.Log.Info($"GetFooter: chequeTask.TextAfterCheque?.Markup is {chequeTask.TextAfterCheque?.Markup}");
            // Value joins the text of all descendants of each direct child. Unlike ParseTextLines,
            // lines are not trimmed here.
            return chequeTask.TextAfterCheque?.Markup?.Elements()?.Select(x => x.Value);
        }

        /// <summary>
        /// Delegates to ParseTextLines, which returns one trimmed line per direct child element and
        /// an empty list when there are none.
        /// </summary>
        internal static List<string> GetTextLines(XElement xElement)
        {
            return ParseTextLines(xElement);
        }

        private static List<string> ParseTextLines(XElement xElement)
        {
            //return value
            List<string> strings = new List<string>();

            //Parse each element and fill with content
            foreach (XElement elem in xElement.Elements())
                strings.Add(elem.Value.Trim());

            // Logs the whole list as indented JSON at Info level, whatever DebugMode is set to.
            PluginContext.Log.Info(JsonConvert.SerializeObject(strings, Formatting.Indented));

            return strings;
        }
    }
}
