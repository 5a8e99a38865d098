/*
 * Contract for orders a sales executive places for a customer. It lists the executive's approved
 * doctors, sends and verifies a one-time code for the customer, places an order with an optional
 * proof file, and reads back an order that executive placed.
 */
using DorveLia_Models.DTOs;

namespace DorveLia_Services.Interfaces
{
    public interface ISalesOrderService
    {
        Task<(bool Success, string Message, List<ApprovedDoctorDto>? Data)> GetApprovedDoctorsAsync(Guid salesExecutiveId);
        Task<(bool Success, string Message, SendOrderOtpResponseDto? Data)> SendOrderOtpAsync(Guid customerId);
        Task<(bool Success, string Message, VerifyOrderOtpResponseDto? Data)> VerifyOrderOtpAsync(VerifyOrderOtpDto dto);
        Task<(bool Success, string Message, OrderResponseDto? Data)> PlaceOrderOnBehalfAsync(Guid salesExecutiveId, PlaceOrderOnBehalfDto dto, Stream? proofStream, string? fileName, long fileSize);
        Task<(bool Success, string Message, OrderResponseDto? Data)> GetOrderDetailsAsync(Guid orderId, Guid salesExecutiveId);
    }
}
