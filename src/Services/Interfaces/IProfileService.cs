/*
 * Contract for a user's shipping addresses: listing, adding, updating and deleting them, each
 * keyed by user id; delete takes a nullable one.
 */
using DorveLia_Models.DTOs;

namespace DorveLia_Services.Interfaces
{
    public interface IProfileService
    {
        Task<(bool Success, string Message, List<ShippingAddressDto>? Data)> GetShippingAddressesAsync(Guid userId);
        Task<(bool Success, string Message, ShippingAddressDto? Data)> AddShippingAddressAsync(Guid userId, AddShippingAddressDto dto);
        Task<(bool Success, string Message)> UpdateShippingAddressAsync(Guid userId, UpdateShippingAddressDto dto);
        Task<(bool Success, string Message)> DeleteShippingAddressAsync(Guid? userId, Guid addressId);
    }
}
