/*
 * Carries only a receipt header under "Receipt", with no item list.
 */
using Newtonsoft.Json;

namespace LorreTra
{
    class ServerConnectionReportResult
    {
        [JsonProperty("Receipt")]
        public ServerConnectionReceipt Receipt { get; set; }
    }
}
