/*
 * Describes one receipt line as received in JSON: price, quantity, discount, tax, payment codes,
 * department and agent or supplier details.
 */
using System;
using Newtonsoft.Json;

namespace LorreTra
{
    class ServerConnectionReceiptItem
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// Price and Quantity stay separate here; no line total is computed in this class.
        /// </summary>
        [JsonProperty("price")]
        public Double Price { get; set; }

        [JsonProperty("quantity")]
        public Double Quantity { get; set; }

        [JsonProperty("discount_type")]
        public string DiscountType { get; set; }

        [JsonProperty("discount_amount")]
        public Double DiscountAmount { get; set; }

        /// <summary>
        /// Takes the JSON "tax_type_name" field, so it holds a name string rather than a numeric
        /// code.
        /// </summary>
        [JsonProperty("tax_type_name")]
        public string TaxType { get; set; }

        /// <summary>
        /// The payment type, payment subject and department are kept as raw integers exactly as
        /// sent.
        /// </summary>
        [JsonProperty("payment_type")]
        public int PaymentType { get; set; }

        [JsonProperty("payment_subject")]
        public int PaymentSubject { get; set; }

        [JsonProperty("department")]
        public int Department { get; set; }

        [JsonProperty("agent_type")]
        public string AgentType { get; set; }

        /// <summary>
        /// Json.NET matches these keys only with this exact "suplier" spelling, apart from letter
        /// case.
        /// </summary>
        [JsonProperty("suplier_name")]
        public string SuplierName { get; set; }

        [JsonProperty("suplier_phone")]
        public string SuplierPhone { get; set; }

        [JsonProperty("suplier_inn")]
        public string SuplierInn { get; set; }
    }
}
