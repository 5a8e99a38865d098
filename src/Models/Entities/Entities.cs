namespace DorveLia_Models.Entities
{
    public class Product
    {
        public Guid ProductId { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public decimal Price { get; set; }
        public int StockQuantity { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class State
    {
        public int StateId { get; set; }
        public string StateName { get; set; } = string.Empty;
        /// <summary>The GST state code, such as "27" for Maharashtra.</summary>
        public string StateCode { get; set; } = string.Empty;
    }

    public class NewsArticle
    {
        public Guid ArticleId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public bool IsPublished { get; set; }
        public DateTime? PublishedAt { get; set; }
        public DateTime CreatedAt { get; set; }
    }

    public class ShippingAddress
    {
        public Guid AddressId { get; set; }
        public Guid UserId { get; set; }
        public string Street { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string? StateCode { get; set; }
        public string Pincode { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
    }

    public class ErrorLog
    {
        public int ErrorLogId { get; set; }
        public string MethodName { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public string? StackTrace { get; set; }
        public string? RequestPath { get; set; }
        public Guid? UserId { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
