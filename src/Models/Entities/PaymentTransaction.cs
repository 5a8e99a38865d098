namespace DorveLia_Models.Entities
{
    /// <summary>
    /// One payment attempt at the gateway, covering the orders named in OrderIds.
    /// </summary>
    public class PaymentTransaction
    {
        public Guid TransactionId { get; set; }
        public Guid UserId { get; set; }
        public string CcAvenueOrderId { get; set; } = string.Empty;
        public string? CcAvenueTrackingId { get; set; }
        public decimal Amount { get; set; }
        /// <summary>"Pending" until the gateway answers; then the gateway's order status.</summary>
        public string PaymentStatus { get; set; } = "Pending";
        /// <summary>Comma-separated ids of the orders this payment settles.</summary>
        public string OrderIds { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
    }
}
