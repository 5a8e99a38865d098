/*
 * Contract for a sales executive's customer view: dashboard figures over an optional order date
 * range, creating a customer for them, and their customers' cities in one state.
 */
using DorveLia_Models.DTOs;

namespace DorveLia_Services.Interfaces
{
    public interface ISalesCustomerService
    {
        Task<(bool Success, string Message, SalesDashboardDto? Data)> GetDashboardStatsAsync(Guid salesExecutiveId, OrderFilterDto? filter);
        Task<(bool Success, string Message, CustomerResponseDto? Data)> CreateSalesCustomerAsync(CreateSalesCustomerDto dto);
        Task<(bool Success, string Message, IEnumerable<string>? Data)> GetCitiesByStateAsync(Guid salesExecutiveId, string state);
    }
}
