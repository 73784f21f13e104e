/*
 * Holds a nullable total income sum, written as JSON text by SerializeState and read back by
 * DeserializeState.
 */
using Newtonsoft.Json;

namespace Brarovo.Front.Api.DatecsCashRegisterPlugin.Models
{
    class VerifierState
    {
        public decimal? TotalIncomeSum { get; set; }

        public static string SerializeState(VerifierState verifierState)
        {
            return JsonConvert.SerializeObject(verifierState);
        }

        public static VerifierState DeserializeState(string data)
        {
            return JsonConvert.DeserializeObject<VerifierState>(data);
        }
    }
}
