/*
 * Reports the outcome of a receipt print: a success flag, the receipt number, any device error
 * code and message, an action string, and two session flags.
 */
namespace LorreTra
{
    class PrintReceiptResult
    {
        /// <summary>
        /// The constructor never sets Id, so it stays 0 until it is assigned.
        /// </summary>
        public int Id { get; set; }
        public bool Success {get; set;}
        public int receiptNumber { get; set; }
        public string ErrorAction { get; set; }
        public int KKMErrorCode { get; set; }
        public string KKMErrorMessage { get; set; }

        public bool isOpenSession { get; set; }
        public bool isCloseSession { get; set; }

        /// <summary>
        /// Only Success is required. For example, new PrintReceiptResult(true, 42) gives receipt
        /// 42, error code 0, empty strings and both session flags false.
        /// </summary>
        public PrintReceiptResult(bool Success,int receiptNumber=0,int KKMErrorCode = 0, string KKMErrorMessage = "", string ErrorAction = "", bool isOpenSession = false, bool isCloseSession = false)
        {
            this.Success = Success;
            this.receiptNumber = receiptNumber;
            this.KKMErrorCode = KKMErrorCode;
            this.KKMErrorMessage = KKMErrorMessage;
            this.ErrorAction = ErrorAction;
            this.isOpenSession = isOpenSession;
            this.isCloseSession = isCloseSession;
        }
        
    }
}
