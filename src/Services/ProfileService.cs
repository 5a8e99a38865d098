/*
 * Keeps users' shipping addresses in the database. Update and delete find an address by both its
 * id and the owning user id, so one belonging to another user is reported as not found and left
 * alone. ApplyDetails copies the editable fields in for both add and update, and ToDto maps
 * entities out for both listing and add.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class ProfileService : IProfileService
    {
        private readonly ApplicationDbContext _context;

        public ProfileService(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<(bool Success, string Message, List<ShippingAddressDto>? Data)> GetShippingAddressesAsync(Guid userId)
        {
            // Oldest first by CreatedAt; a user with no addresses, or an unknown user id, gets
            // success with an empty list.
            var addresses = await _context.ShippingAddresses
                .Where(a => a.UserId == userId)
                .OrderBy(a => a.CreatedAt)
                .ToListAsync();
            return (true, "Shipping addresses retrieved successfully", addresses.Select(ToDto).ToList());
        }

        public async Task<(bool Success, string Message, ShippingAddressDto? Data)> AddShippingAddressAsync(Guid userId, AddShippingAddressDto dto)
        {
            // Only that the user exists is checked, not their role, before an address is created
            // for them.
            if (!await _context.Users.AnyAsync(u => u.UserId == userId))
            {
                return (false, "Doctor not found", null);
            }

            // Id, owner and creation time are set here rather than taken from the DTO; CreatedAt
            // is what the listing sorts by.
            var address = new ShippingAddress { AddressId = Guid.NewGuid(), UserId = userId, CreatedAt = DateTime.UtcNow };
            ApplyDetails(dto, address);
            _context.ShippingAddresses.Add(address);
            await _context.SaveChangesAsync();
            return (true, "Shipping address added successfully", ToDto(address));
        }

        public async Task<(bool Success, string Message)> UpdateShippingAddressAsync(Guid userId, UpdateShippingAddressDto dto)
        {
            // Matching the user id as well means an address id owned by someone else gives the
            // not-found result.
            var address = await _context.ShippingAddresses.FirstOrDefaultAsync(a => a.AddressId == dto.AddressId && a.UserId == userId);
            if (address == null)
            {
                return (false, "Shipping address not found for this doctor");
            }

            ApplyDetails(dto, address);
            await _context.SaveChangesAsync();
            return (true, "Shipping address updated successfully");
        }

        public async Task<(bool Success, string Message)> DeleteShippingAddressAsync(Guid? userId, Guid addressId)
        {
            var address = await _context.ShippingAddresses.FirstOrDefaultAsync(a => a.AddressId == addressId && a.UserId == userId);
            if (address == null)
            {
                return (false, "Shipping address not found");
            }

            // The row is removed outright once it matches both ids.
            _context.ShippingAddresses.Remove(address);
            await _context.SaveChangesAsync();
            return (true, "Shipping address deleted successfully");
        }

        /// <summary>
        /// Because this takes AddShippingAddressDto, UpdateShippingAddressDto is accepted here as
        /// its subtype. Only street, city, state, state code and pincode are copied; id, owner and
        /// creation time stay as they are.
        /// </summary>
        private static void ApplyDetails(AddShippingAddressDto dto, ShippingAddress address)
        {
            address.Street = dto.Street;
            address.City = dto.City;
            address.State = dto.State;
            address.StateCode = dto.StateCode;
            address.Pincode = dto.Pincode;
        }

        private static ShippingAddressDto ToDto(ShippingAddress address)
        {
            return new ShippingAddressDto
            {
                AddressId = address.AddressId,
                UserId = address.UserId,
                Street = address.Street,
                City = address.City,
                State = address.State,
                StateCode = address.StateCode,
                Pincode = address.Pincode
            };
        }
    }
}
