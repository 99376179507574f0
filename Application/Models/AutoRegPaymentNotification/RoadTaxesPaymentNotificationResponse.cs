namespace Application.Models.AutoRegPaymentNotification
{
    /// <summary>
    /// AutoReg reply to a payment notification; statusCode is "1" or "0".
    /// </summary>
    public class RoadTaxesPaymentNotificationResponse
    {
        public string statusCode { get; set; }
        public string message { get; set; }
    }
}
