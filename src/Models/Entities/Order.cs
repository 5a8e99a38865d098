namespace DorveLia_Models.Entities
{
    public class Order
    {
        public Guid OrderId { get; set; }
        public string OrderNumber { get; set; } = string.Empty;
        public Guid UserId { get; set; }
        public Guid? PlacedBy { get; set; }
        public Guid? ShippingAddressId { get; set; }
        public string PaymentMethod { get; set; } = string.Empty;
        public string? Notes { get; set; }
        public string? OrderFulFillBy { get; set; }
        public string? ProofFilePath { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal PendingAmount { get; set; }
        /// <summary>"Pending" or "Paid".</summary>
        public string PaymentStatus { get; set; } = "Pending";
        /// <summary>"Pending", "Approved" or "Rejected".</summary>
        public string ApprovalStatus { get; set; } = "Pending";
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
        public List<OrderItem> Items { get; set; } = new();
    }

    public class OrderItem
    {
        public Guid OrderItemId { get; set; }
        public Guid OrderId { get; set; }
        public Guid ProductId { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal? DiscountPercentage { get; set; }
        public decimal? DiscountedPrice { get; set; }
        public decimal TotalPrice { get; set; }
    }
}
