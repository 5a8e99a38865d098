/*
 * Lists active products as DTOs carrying id, name, price and stock, sorted by product name. It is
 * a single database read.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.DTOs;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class ProductService : IProductService
    {
        private readonly ApplicationDbContext _context;

        public ProductService(ApplicationDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Every active product with its stock; the stock is shared, so it is the same for every sales executive.
        /// </summary>
        public async Task<(bool Success, string Message, IEnumerable<ProductResponseDto>? Data)> GetAllProductsWithInventoryAsync(Guid salesExecutiveId)
        {
            // Filtering, sorting and projection all run in the database query. An empty result is
            // still reported as success.
            var products = await _context.Products
                .Where(p => p.IsActive)
                .OrderBy(p => p.ProductName)
                .Select(p => new ProductResponseDto
                {
                    ProductId = p.ProductId,
                    ProductName = p.ProductName,
                    Price = p.Price,
                    StockQuantity = p.StockQuantity
                })
                .ToListAsync();
            return (true, "Products retrieved successfully", products);
        }
    }
}
