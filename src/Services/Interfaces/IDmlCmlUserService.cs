/*
 * Contract for listing users by an optional customer type and city, and for listing cities.
 */
using DorveLia_Models.DTOs;

namespace DorveLia_Services.Interfaces
{
    public interface IDmlCmlUserService
    {
        Task<(bool Success, string Message, List<DmlCmlUserDto>? Data)> GetByCustomerTypeAndCityAsync(string? customerType, string? city);
        Task<(bool Success, string Message, List<string>? Data)> GetCitiesAsync();
    }
}
