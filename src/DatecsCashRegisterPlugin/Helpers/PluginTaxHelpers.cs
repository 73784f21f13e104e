/*
 * Picks a sale's tax group. && binds before ||, so the default is used when TaxId is empty or when
 * the task has neither card nor cash payments.
 */
using Brarovo.Front.Api.Data.Device.Tasks;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers
{
    internal static class PluginTaxHelpers
    {
        public static string GetTaxGroup(ChequeTask chequeTask, string partialPaymentDefault, ChequeSale sale)
        {
            return string.IsNullOrEmpty(sale.TaxId) || chequeTask?.CardPayments?.Count == 0 && chequeTask?.CashPayments?.Count == 0
                ? partialPaymentDefault
                : sale.TaxId;
        }
    }
}
