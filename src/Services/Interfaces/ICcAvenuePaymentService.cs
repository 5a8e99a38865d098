/*
 * Contract for payment work with the payment gateway: building the request form, reading its
 * encrypted response, querying status, order details and tracking, computing a checksum and
 * starting refunds. All but GenerateChecksumAsync answer a tuple that leads with a Success flag.
 */
using DorveLia_Models.Entities;

namespace DorveLia_Services.Interfaces
{
    public interface ICcAvenuePaymentService
    {
        Task<(Dictionary<string, string> Form, string RequestUrl, string OrderId)> PreparePaymentRequestAsync(Guid userId, decimal amount);
        Task<(bool Success, string Message, PaymentTransaction? Transaction, string? OrderMessage, string? OrderNumbers)> ProcessPaymentResponseAsync(string encResp);
        Task<(bool Success, string Status, object? Details)> QueryTransactionStatusAsync(string orderId);
        Task<(bool Success, object? Data, string? Error)> GetOrderDetailsAsync(string orderId);
        Task<string> GenerateChecksumAsync(Dictionary<string, string> parameters);
        Task<(bool Success, string Message, object? Details)> InitiateRefundAsync(string orderId, string trackingId, decimal amount, string refundReason);
        Task<(bool Success, string Status, object? Details)> OrderStatusTrackerAsync(string orderId, string? trackingId);
    }
}
