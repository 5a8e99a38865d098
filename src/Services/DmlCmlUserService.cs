/*
 * Lists users whose CustomerType is DML or CML, optionally filtered by type and billing city, and
 * returns the distinct billing cities among them. Both methods start from the Dealers query, so
 * any filter can only narrow that set.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class DmlCmlUserService : IDmlCmlUserService
    {
        /// <summary>
        /// Matched exactly against the stored CustomerType, so lower-case stored values are not
        /// included.
        /// </summary>
        private static readonly string[] DealerTypes = { "DML", "CML" };

        private readonly ApplicationDbContext _context;

        public DmlCmlUserService(ApplicationDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Built anew on each access, so each method composes its own filters on a fresh query.
        /// </summary>
        private IQueryable<User> Dealers => _context.Users.Where(u => DealerTypes.Contains(u.CustomerType));

        public async Task<(bool Success, string Message, List<DmlCmlUserDto>? Data)> GetByCustomerTypeAndCityAsync(string? customerType, string? city)
        {
            var query = Dealers;
            if (!string.IsNullOrWhiteSpace(customerType))
            {
                // The argument is upper-cased, so "dml" matches a stored "DML". A value other than
                // DML or CML gives an empty list, because Dealers already restricts the type.
                query = query.Where(u => u.CustomerType == customerType.ToUpper());
            }
            if (!string.IsNullOrWhiteSpace(city))
            {
                // The city is compared exactly, with no change of case.
                query = query.Where(u => u.BillingCity == city);
            }

            var users = await query
                .OrderBy(u => u.FullName)
                .Select(u => new DmlCmlUserDto
                {
                    UserId = u.UserId,
                    FullName = u.FullName,
                    CompanyName = u.CompanyName,
                    CustomerType = u.CustomerType,
                    City = u.BillingCity,
                    State = u.BillingState,
                    MobileNumber = u.MobileNumber,
                    DrugLicenseNumber = u.DrugLicenseNumber,
                    GstNumber = u.GstNumber
                })
                .ToListAsync();
            return (true, "Users retrieved successfully", users);
        }

        public async Task<(bool Success, string Message, List<string>? Data)> GetCitiesAsync()
        {
            // Leaves out null and empty cities and removes duplicates before sorting.
            var cities = await Dealers
                .Where(u => u.BillingCity != null && u.BillingCity != "")
                .Select(u => u.BillingCity!)
                .Distinct()
                .OrderBy(c => c)
                .ToListAsync();
            return (true, "Cities retrieved successfully", cities);
        }
    }
}
