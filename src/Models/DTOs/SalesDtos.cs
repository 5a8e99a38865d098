using System.ComponentModel.DataAnnotations;

namespace DorveLia_Models.DTOs
{
    public class OrderFilterDto
    {
        public DateTime? OrderDateStart { get; set; }
        public DateTime? OrderDateEnd { get; set; }
    }

    public class SalesDashboardDto
    {
        public int TotalCustomers { get; set; }
        public int TotalOrders { get; set; }
        public decimal TotalOrderAmount { get; set; }
        public int PendingApprovalOrders { get; set; }
        public int PaidOrders { get; set; }
        public decimal PendingAmount { get; set; }
    }

    public class ApprovedDoctorDto
    {
        public Guid UserId { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string MobileNumber { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
    }

    public class ProductResponseDto
    {
        public Guid ProductId { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public int StockQuantity { get; set; }
    }

    public class SendOrderOtpDto
    {
        [Required(ErrorMessage = "Customer ID is required")]
        public Guid CustomerId { get; set; }
    }

    public class SendOrderOtpResponseDto
    {
        public Guid CustomerId { get; set; }
        public string MaskedMobileNumber { get; set; } = string.Empty;
        public DateTime ExpiresAt { get; set; }
    }

    public class VerifyOrderOtpDto
    {
        [Required(ErrorMessage = "Customer ID is required")]
        public Guid CustomerId { get; set; }

        [Required(ErrorMessage = "OTP is required")]
        public string Otp { get; set; } = string.Empty;
    }

    public class VerifyOrderOtpResponseDto
    {
        public Guid CustomerId { get; set; }
        public bool IsVerified { get; set; }
        public DateTime VerifiedAt { get; set; }
    }

    public class SalesOrderItemDto
    {
        public Guid ProductId { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal? DiscountPercentage { get; set; }
        public decimal? DiscountedPrice { get; set; }
    }

    public class OrderItemResponseDto : SalesOrderItemDto
    {
        public Guid OrderItemId { get; set; }
    }

    public class PlaceOrderOnBehalfDto
    {
        [Required(ErrorMessage = "Customer ID is required")]
        public Guid CustomerId { get; set; }

        [Required(ErrorMessage = "Order items are required")]
        [MinLength(1, ErrorMessage = "At least one order item is required")]
        public List<SalesOrderItemDto> OrderItems { get; set; } = new();

        public Guid? ShippingAddressId { get; set; }

        [Required(ErrorMessage = "Payment method is required")]
        public string PaymentMethod { get; set; } = string.Empty;

        public string? Notes { get; set; }
        public string? OrderFulFillBy { get; set; }
    }

    public class OrderResponseDto
    {
        public Guid OrderId { get; set; }
        public string OrderNumber { get; set; } = string.Empty;
        public Guid CustomerId { get; set; }
        public Guid? PlacedBy { get; set; }
        public Guid? ShippingAddressId { get; set; }
        public string PaymentMethod { get; set; } = string.Empty;
        public string? Notes { get; set; }
        public string? OrderFulFillBy { get; set; }
        public string? ProofFilePath { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal PendingAmount { get; set; }
        public string PaymentStatus { get; set; } = string.Empty;
        public string ApprovalStatus { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public List<OrderItemResponseDto> Items { get; set; } = new();
    }

    public class UpdateQuantityRequest
    {
        [Required(ErrorMessage = "Order ID is required")]
        public Guid OrderId { get; set; }

        [Required(ErrorMessage = "Items are required")]
        [MinLength(1, ErrorMessage = "At least one item is required")]
        public List<UpdateQuantityItemDto> Items { get; set; } = new();
    }

    public class UpdateQuantityItemDto
    {
        public Guid OrderItemId { get; set; }
        public int Quantity { get; set; }
    }

    public class StateResponseDto
    {
        public int StateId { get; set; }
        public string StateName { get; set; } = string.Empty;
        public string StateCode { get; set; } = string.Empty;
    }

    public class NewsArticleResponseDto
    {
        public Guid ArticleId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public bool IsPublished { get; set; }
        public DateTime? PublishedAt { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
