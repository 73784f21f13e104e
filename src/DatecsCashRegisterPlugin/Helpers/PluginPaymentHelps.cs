/*
 * Builds extra receipt text from payments and checks whether the payments cover a cheque.
 * GetPaymentsStr looks up the order and emits a line for each order payment whose sum matches no
 * cash or card payment sum on the task. It always ends with the cashier line.
 */
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers
{
    internal sealed class PluginPaymentHelps
    {
        internal static IEnumerable<string> GetPaymentsStr(ChequeTask chequeTask)
        {
            var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);
            foreach (var item in order.Payments)
            {
                if (!chequeTask.CashPayments.Any(x => x.Sum == item.Sum)
               && !chequeTask.CardPayments.Any(x => x.Sum == item.Sum))
                    yield return string.Join(", "
                    , $"Авансово плащане {order.Number} : {item.Type.Name} : {item.Sum}");
            }

            yield return $"{Resource.CashierString} : {chequeTask.CashierName}";
        }

        /// <summary>
        /// True when the task has no cash and no card payments. Otherwise it is true only if
        /// ResultSum equals prepayment plus cash plus card, e.g. 30 = 10 + 20 + 0.
        /// </summary>
        internal static bool IsTherePrepayment(ChequeTask chequeTask)
        {
            if (chequeTask?.CardPayments?.Count == 0 && chequeTask?.CashPayments?.Count == 0)
            {
                return true;
            }

            return chequeTask.ResultSum ==
                   chequeTask.PrepaymentSum + chequeTask.CashPayments.Sum(x => x.Sum) +
                   chequeTask.CardPayments.Sum(x => x.Sum);
        }
    }
}
