/*
 * Changes item quantities on a non-deleted order, recomputes each changed line total, the order
 * total and, while payment is pending, the pending amount, then saves once.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.DTOs;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class OrderService : IOrderService
    {
        private readonly ApplicationDbContext _context;

        public OrderService(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<(bool Success, string Message)> UpdateOrderQuantitiesAsync(UpdateQuantityRequest request)
        {
            // Items are loaded with the order because the per-item lookup and the total both work
            // on order.Items in memory.
            var order = await _context.Orders.Include(o => o.Items).FirstOrDefaultAsync(o => o.OrderId == request.OrderId && !o.IsDeleted);
            if (order == null)
            {
                return (false, "Order not found");
            }

            // Changes apply in request order; the first unknown item id or quantity of zero or
            // less returns at once, before SaveChangesAsync, so this call saves none of the
            // changes.
            foreach (var change in request.Items)
            {
                var item = order.Items.FirstOrDefault(i => i.OrderItemId == change.OrderItemId);
                if (item == null)
                {
                    return (false, $"Order item {change.OrderItemId} not found");
                }
                if (change.Quantity <= 0)
                {
                    return (false, $"Quantity for order item {change.OrderItemId} must be greater than 0");
                }
                item.Quantity = change.Quantity;
                // Uses the discounted price when present, else the list price: quantity 3 at Price
                // 100 with DiscountedPrice 80 gives 240.
                item.TotalPrice = item.Quantity * (item.DiscountedPrice ?? item.Price);
            }

            // The sum covers every item of the order, including those the request left unchanged.
            order.TotalAmount = order.Items.Sum(i => i.TotalPrice);
            // Only when PaymentStatus is exactly "Pending" does the pending amount follow the new
            // total; otherwise the stored value stays.
            if (order.PaymentStatus == "Pending")
            {
                order.PendingAmount = order.TotalAmount;
            }
            await _context.SaveChangesAsync();
            return (true, "Order quantities updated successfully");
        }
    }
}
