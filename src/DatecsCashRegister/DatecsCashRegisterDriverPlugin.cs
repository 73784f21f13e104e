/*
 * Registers the Datecs cheque task processor and cash register factory with the host, and keeps
 * each returned handle so that Dispose can release it. The current and default thread cultures are
 * first taken from the host terminal settings. They are replaced whenever the host reports a
 * culture change. If registration throws a payment-system registration error, the plugin logs a
 * warning with the factory code and asks the host to shut it down.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Data.Organization;

namespace Brarovo.Front.Api.DatecsCashRegister
{
    [PluginLicenseModuleId(21064801)]
    public class DatecsCashRegisterDriverPlugin : IFrontPlugin
    {
        /// <summary>
        /// Holds the registration and subscription handles returned by the host. The constructor
        /// fills it, and Dispose releases every entry.
        /// </summary>
        private readonly List<IDisposable> _subscriptions;

        public DatecsCashRegisterDriverPlugin()
        {
            // This runs before the factory is built. The factory reads its setting labels through
            // CultureInfo.CurrentCulture in its own constructor, so this order makes the labels
            // come out in the terminal's culture.
            ReinitializeCultureSubscribe();
            _subscriptions = new List<IDisposable>();
            DatecsCashRegisterFactory
            cashRegisterFactory = new DatecsCashRegisterFactory();
            DatecsCashRegisters.DatecsChequeTaskProcessor
                chequeTaskProcessor = new DatecsCashRegisters.DatecsChequeTaskProcessor();
            try
            {
                _subscriptions.Add(PluginContext.Operations
                    .RegisterChequeTaskProcessor(chequeTaskProcessor));
                _subscriptions.Add(PluginContext.Operations
                    .RegisterCashRegisterFactory(cashRegisterFactory));
                // The notification carries a pair. Item1 becomes the formatting culture and Item2
                // becomes the UI culture.
                _subscriptions.Add(PluginContext.Notifications.CurrentCultureChanged.Subscribe(cultures => ReinitializeCultureSubscribe(cultures.Item1, cultures.Item2)));
            }
            catch (Exceptions.PaymentSystemRegistrationException ex)
            {
                PluginContext.Log.WarnFormat("DatecsCashRegisterDriverPlugin :: '{0}' wasn't registered. Reason: {1}",
                    cashRegisterFactory.FactoryCode, ex.Message);
                // Handles added before the exception stay in _subscriptions and are still released
                // by Dispose.
                PluginContext.Shutdown();
            }
        }

        private void ReinitializeCultureSubscribe(CultureInfo culture = null, CultureInfo uiCulture = null)
        {
            // Both values are null only on the constructor call, so the cultures come from the
            // host terminal settings. A change notification passes explicit values instead.
            if (culture == null && uiCulture == null)
            {
                IHostTerminalSettings hostTerminalSettings = PluginContext.Operations.GetHostTerminalSettings();
                culture = hostTerminalSettings.Culture;
                uiCulture = hostTerminalSettings.UICulture;
            }
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
            // Setting the DefaultThread values too means threads started later begin in the same
            // cultures, not just the current thread.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
        }

        public void Dispose()
        {
            if (_subscriptions != null)
            {
                foreach (IDisposable subscription in _subscriptions)
                {
                    subscription?.Dispose();
                }
            }
        }
    }
}
