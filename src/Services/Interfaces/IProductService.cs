/*
 * Contract for listing products with their stock for a sales executive.
 */
using DorveLia_Models.DTOs;

namespace DorveLia_Services.Interfaces
{
    public interface IProductService
    {
        Task<(bool Success, string Message, IEnumerable<ProductResponseDto>? Data)> GetAllProductsWithInventoryAsync(Guid salesExecutiveId);
    }
}
