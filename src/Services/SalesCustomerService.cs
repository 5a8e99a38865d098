/*
 * Gives a sales executive figures and lookups over the users whose CreatedBy is that executive. It
 * creates customers for them by delegating to ICustomerService. The dashboard counts those
 * customers and sums their non-deleted orders within an optional date range. The city lookup lists
 * the distinct billing cities of those customers in one state.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.DTOs;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class SalesCustomerService : ISalesCustomerService
    {
        private readonly ApplicationDbContext _context;
        private readonly ICustomerService _customerService;

        public SalesCustomerService(ApplicationDbContext context, ICustomerService customerService)
        {
            _context = context;
            _customerService = customerService;
        }

        public async Task<(bool Success, string Message, SalesDashboardDto? Data)> GetDashboardStatsAsync(Guid salesExecutiveId, OrderFilterDto? filter)
        {
            // customerIds stays an unexecuted query: it becomes a subquery of the order filter and
            // is run again for the customer count.
            var customerIds = _context.Users.Where(u => u.CreatedBy == salesExecutiveId).Select(u => u.UserId);
            var orders = _context.Orders.Where(o => !o.IsDeleted && customerIds.Contains(o.UserId));
            if (filter?.OrderDateStart is DateTime start)
            {
                // The start is compared as given, so its time of day matters.
                orders = orders.Where(o => o.CreatedAt >= start);
            }
            if (filter?.OrderDateEnd is DateTime end)
            {
                // The end date counts as a whole day.
                var endExclusive = end.Date.AddDays(1);
                // An end at 15:00 on some day becomes midnight at the start of the next day, so an
                // order at 18:00 that day still counts.
                orders = orders.Where(o => o.CreatedAt < endExclusive);
            }
            // Orders are loaded once, and every figure except the customer count is computed in
            // memory from this list; with no filter it holds all the executive's non-deleted
            // orders.
            var orderList = await orders.ToListAsync();

            // The customer count ignores the date range and includes customers with no orders; the
            // status counts need exact "Pending" and "Paid" strings.
            var dashboard = new SalesDashboardDto
            {
                TotalCustomers = await customerIds.CountAsync(),
                TotalOrders = orderList.Count,
                TotalOrderAmount = orderList.Sum(o => o.TotalAmount),
                PendingApprovalOrders = orderList.Count(o => o.ApprovalStatus == "Pending"),
                PaidOrders = orderList.Count(o => o.PaymentStatus == "Paid"),
                PendingAmount = orderList.Sum(o => o.PendingAmount)
            };
            return (true, "Dashboard statistics retrieved successfully", dashboard);
        }

        public async Task<(bool Success, string Message, CustomerResponseDto? Data)> CreateSalesCustomerAsync(CreateSalesCustomerDto dto)
        {
            // The DTO is passed as is, so CreateSalesCustomerDto must be a CreateCustomerDto; the
            // executive's id goes in as createdBy, the value the other two methods match on
            // CreatedBy.
            return await _customerService.CreateCustomerAsync(dto, dto.SalesExecutiveId);
        }

        public async Task<(bool Success, string Message, IEnumerable<string>? Data)> GetCitiesByStateAsync(Guid salesExecutiveId, string state)
        {
            // The state must match exactly; null and empty cities are dropped and each remaining
            // name appears once, sorted.
            var cities = await _context.Users
                .Where(u => u.CreatedBy == salesExecutiveId && u.BillingState == state && u.BillingCity != null && u.BillingCity != "")
                .Select(u => u.BillingCity!)
                .Distinct()
                .OrderBy(c => c)
                .ToListAsync();
            return (true, "Cities retrieved successfully", cities);
        }
    }
}
