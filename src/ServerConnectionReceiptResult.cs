/*
 * Pairs one receipt header with its item list. Items stays null if "Items" is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LorreTra
{
    class ServerConnectionReceiptResult
    {
        [JsonProperty("Receipt")]
        public ServerConnectionReceipt Receipt { get; set; }

        [JsonProperty("Items")]
        public List<ServerConnectionReceiptItem> Items { get; set; }
    }
}
