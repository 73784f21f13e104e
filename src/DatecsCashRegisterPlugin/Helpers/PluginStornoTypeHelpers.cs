/*
 * Asks the user to pick a storno reason from a popup listing every StornoType name. It returns the
 * chosen value's underlying number as a single character and falls back to Refund if parsing
 * fails.
 */
using Brarovo.Front.Api.DatecsCashRegisterPlugin.DatecsCashRegisterTypes;
using Brarovo.Front.Api.DatecsCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.UI;
using System;
using System.Linq;


namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Helpers
{
    internal sealed class PluginStornoTypeHelpers
    {
        public static string GetStornoType(IViewManager viewManager)
        {
            var actions = Enum.GetValues(typeof(StornoType))
                .Cast<StornoType>()
                .Select(v => v.ToString())
                .ToList();

            var index = viewManager.ShowChooserPopup(Resource.DatecsStronoReasonReturn, actions);

            // An index outside the list throws on actions[index]; that is rethrown as a plain
            // Exception carrying the command-not-executed text.
            try
            {
                return Enum.TryParse(actions[index], true, out StornoType stornoType) ? ((char)stornoType).ToString() : ((char)StornoType.Refund).ToString();
            }
            catch (Exception)
            {
                throw new Exception(Resource.CommandNotExecutedString ?? string.Empty);
            }
        }
    }
}
