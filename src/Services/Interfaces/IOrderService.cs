/*
 * Contract for changing the item quantities of an existing order.
 */
using DorveLia_Models.DTOs;

namespace DorveLia_Services.Interfaces
{
    public interface IOrderService
    {
        Task<(bool Success, string Message)> UpdateOrderQuantitiesAsync(UpdateQuantityRequest request);
    }
}
