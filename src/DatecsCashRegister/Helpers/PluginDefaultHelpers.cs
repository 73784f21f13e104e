/*
 * Turns every member of the BaudRate enum into a choice for the baud rate setting. Each choice has
 * the member's numeric value as its Name and the member name, without its first three characters,
 * as its Label.
 */
using Brarovo.Front.Api.Data.Device.Settings;
using System.Collections.Generic;
using static Brarovo.Front.Api.DatecsCashRegister.DatecsCashRegisters.DatecsCashRegister;

namespace Brarovo.Front.Api.DatecsCashRegister.Helpers
{
    class PluginDefaultHelpers
    {
        internal static List<DeviceCustomEnumSettingValue> GetBaudrates()
        {
            List<DeviceCustomEnumSettingValue> baudrates = new List<DeviceCustomEnumSettingValue>();

            // The int loop variable requires the enum's values to convert to int; any other
            // underlying type throws InvalidCastException.
            foreach (int x in System.Enum.GetValues(typeof(BaudRate)))
            {
                var name = System.Enum.GetName(typeof(BaudRate), x);
                // Substring(3) throws ArgumentOutOfRangeException for a member name shorter than
                // three characters.
                baudrates.Add(
                    new DeviceCustomEnumSettingValue
                    {
                        Label = name.Substring(3),
                        Name = x.ToString()
                    }
                );
            }

            return baudrates;
        }
    }
}
