/*
 * Maps one receipt header from snake_case JSON keys: payment split, discount, client contacts,
 * cashier details and a connection key.
 */
using System;
using Newtonsoft.Json;

namespace LorreTra
{
    class ServerConnectionReceipt
    {
         [JsonProperty("id")]
         public int Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Declared as an integer flag rather than a bool, so the JSON carries a number here.
        /// </summary>
        [JsonProperty("is_electronic")]
        public int isElectronic { get; set; }

         /// <summary>
         /// The amounts are binary doubles. Summing them can show rounding, for example 0.1 + 0.2
         /// gives 0.30000000000000004.
         /// </summary>
         [JsonProperty("amount_cash")]
         public Double amountCash { get; set; }

         [JsonProperty("amount_electronically")]
         public Double amountElectronically { get; set; }

         [JsonProperty("amount_prepaid")]
         public Double amountPrepaid { get; set; }

         [JsonProperty("amount_credit")]
         public Double amountCredit { get; set; }

         [JsonProperty("amount_other")]
         public Double amountOther { get; set; }

         [JsonProperty("discount_type")]
         public string DiscountType { get; set; }

         [JsonProperty("discount_amount")]
         public Double DiscountAmount { get; set; }

         [JsonProperty("client_tel")]
         public string clientTel { get; set; }

         [JsonProperty("client_email")]
         public string clientEmail { get; set; }

         [JsonProperty("cashier")]
         public string cashier { get; set; }

         [JsonProperty("cashierINN")]
         public string cashierINN { get; set; }

         /// <summary>
         /// Read from "connection_key"; the C# name Key is shorter than the JSON name.
         /// </summary>
         [JsonProperty("connection_key")]
         public string Key { get; set; }
    }
}
