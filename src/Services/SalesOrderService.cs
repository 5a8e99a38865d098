/*
 * Supports orders a sales executive places for a customer, with a six-digit one-time code sent by
 * SMS for confirmation. SendOrderOtpAsync stores the code and its expiry on the customer's user
 * row, and VerifyOrderOtpAsync checks it and clears it. PlaceOrderOnBehalfAsync checks the
 * customer and product ids, builds the order with its items and totals, stores an optional proof
 * file and saves. GetOrderDetailsAsync returns an order only to the executive recorded as placing
 * it. ToResponseDto is the mapping both order methods share.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.Common;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class SalesOrderService : ISalesOrderService
    {
        /// <summary>
        /// Used both for the stored expiry and in the SMS text, so the two always agree.
        /// </summary>
        private const int OtpValidityMinutes = 5;

        private readonly ApplicationDbContext _context;
        private readonly ISmsService _smsService;
        private readonly IFileService _fileService;

        public SalesOrderService(ApplicationDbContext context, ISmsService smsService, IFileService fileService)
        {
            _context = context;
            _smsService = smsService;
            _fileService = fileService;
        }

        public async Task<(bool Success, string Message, List<ApprovedDoctorDto>? Data)> GetApprovedDoctorsAsync(Guid salesExecutiveId)
        {
            // Only users this executive created, with the doctor role and ApprovalStatus exactly
            // "Approved", sorted by name; billing city and state fill the DTO's City and State.
            var doctors = await _context.Users
                .Where(u => u.CreatedBy == salesExecutiveId && u.UserRole == UserRoles.Doctor && u.ApprovalStatus == "Approved")
                .OrderBy(u => u.FullName)
                .Select(u => new ApprovedDoctorDto
                {
                    UserId = u.UserId,
                    FullName = u.FullName,
                    MobileNumber = u.MobileNumber,
                    Email = u.Email,
                    City = u.BillingCity,
                    State = u.BillingState
                })
                .ToListAsync();
            return (true, "Approved doctors retrieved successfully", doctors);
        }

        public async Task<(bool Success, string Message, SendOrderOtpResponseDto? Data)> SendOrderOtpAsync(Guid customerId)
        {
            // FindAsync looks up by primary key, so any user id is accepted, whatever the role.
            var customer = await _context.Users.FindAsync(customerId);
            if (customer == null)
            {
                return (false, "Customer not found", null);
            }

            // GetInt32's upper bound is exclusive, so the code runs from 100000 to 999999 and
            // always has six digits; a new request overwrites any earlier code.
            customer.OrderOtp = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
            // Stored in UTC, the same clock VerifyOrderOtpAsync compares against.
            customer.OrderOtpExpiresAt = DateTime.UtcNow.AddMinutes(OtpValidityMinutes);
            await _context.SaveChangesAsync();
            // The code is saved before the SMS is sent, so if sending throws, the new code is
            // already stored and the earlier one already replaced.
            await _smsService.SendSmsAsync(customer.MobileNumber,
                $"{customer.OrderOtp} is your OTP to confirm an order placed on your behalf. It is valid for {OtpValidityMinutes} minutes.");

            // Masking keeps the last four digits: "0123456789" becomes "XXXXXX6789"; a number of
            // four or fewer characters comes back unchanged.
            var mobile = customer.MobileNumber;
            return (true, "OTP sent successfully", new SendOrderOtpResponseDto
            {
                CustomerId = customerId,
                MaskedMobileNumber = mobile.Length > 4 ? new string('X', mobile.Length - 4) + mobile[^4..] : mobile,
                ExpiresAt = customer.OrderOtpExpiresAt.Value
            });
        }

        public async Task<(bool Success, string Message, VerifyOrderOtpResponseDto? Data)> VerifyOrderOtpAsync(VerifyOrderOtpDto dto)
        {
            var customer = await _context.Users.FindAsync(dto.CustomerId);
            // This covers both an unknown customer id and a customer with no pending code,
            // including one whose code was already used.
            if (customer?.OrderOtp == null)
            {
                return (false, "No OTP was sent to this customer", null);
            }
            // A code passes up to its expiry instant; after that it fails even when correct, and
            // it stays stored until the next send replaces it.
            if (customer.OrderOtpExpiresAt < DateTime.UtcNow)
            {
                return (false, "OTP has expired", null);
            }
            // An exact string comparison against the stored code; a failed attempt leaves the code
            // and its expiry unchanged.
            if (customer.OrderOtp != dto.Otp)
            {
                return (false, "Invalid OTP", null);
            }

            // A code is good for one verification only.
            customer.OrderOtp = null;
            // With both fields cleared, a second verification with the same code stops at the
            // no-OTP check.
            customer.OrderOtpExpiresAt = null;
            await _context.SaveChangesAsync();
            return (true, "OTP verified successfully", new VerifyOrderOtpResponseDto
            {
                CustomerId = dto.CustomerId,
                IsVerified = true,
                VerifiedAt = DateTime.UtcNow
            });
        }

        public async Task<(bool Success, string Message, OrderResponseDto? Data)> PlaceOrderOnBehalfAsync(Guid salesExecutiveId, PlaceOrderOnBehalfDto dto, Stream? proofStream, string? fileName, long fileSize)
        {
            if (!await _context.Users.AnyAsync(u => u.UserId == dto.CustomerId))
            {
                return (false, "Customer not found", null);
            }
            // Duplicate ids are collapsed first so the database count can equal the list size:
            // lines for products A, A and B give two ids, and two matching rows pass.
            var productIds = dto.OrderItems.Select(i => i.ProductId).Distinct().ToList();
            var knownProducts = await _context.Products.CountAsync(p => productIds.Contains(p.ProductId));
            // An empty item list gives zero ids and zero matches, so it passes here and produces
            // an order with a total of 0.
            if (knownProducts != productIds.Count)
            {
                return (false, "One or more products were not found", null);
            }

            // The order number is "SO" plus the UTC time to the millisecond as 17 digits. Product
            // name, price and discounts are taken from the request items. Line totals are quantity
            // times the discounted price, else the price, so 2 at 150 with no discount gives 300.
            var order = new Order
            {
                OrderId = Guid.NewGuid(),
                OrderNumber = "SO" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff"),
                UserId = dto.CustomerId,
                PlacedBy = salesExecutiveId,
                ShippingAddressId = dto.ShippingAddressId,
                PaymentMethod = dto.PaymentMethod,
                Notes = dto.Notes,
                OrderFulFillBy = dto.OrderFulFillBy,
                CreatedAt = DateTime.UtcNow,
                Items = dto.OrderItems.Select(i => new OrderItem
                {
                    OrderItemId = Guid.NewGuid(),
                    ProductId = i.ProductId,
                    ProductName = i.ProductName,
                    Quantity = i.Quantity,
                    Price = i.Price,
                    DiscountPercentage = i.DiscountPercentage,
                    DiscountedPrice = i.DiscountedPrice,
                    TotalPrice = i.Quantity * (i.DiscountedPrice ?? i.Price)
                }).ToList()
            };
            // The total is the sum of line totals, and the pending amount starts equal to it;
            // payment and approval status are not set here.
            order.TotalAmount = order.Items.Sum(i => i.TotalPrice);
            order.PendingAmount = order.TotalAmount;

            // A proof is stored only when a stream is given and fileSize is positive; a missing
            // name becomes "proof". The path IFileService returns is kept on the order, and the
            // file is written before the order is saved.
            if (proofStream != null && fileSize > 0)
            {
                order.ProofFilePath = await _fileService.SaveFileAsync(proofStream, fileName ?? "proof", "OrderProofs");
            }

            _context.Orders.Add(order);
            // The order and its items are saved in one SaveChangesAsync; the response is built
            // from the in-memory order.
            await _context.SaveChangesAsync();
            return (true, "Order placed successfully", ToResponseDto(order));
        }

        public async Task<(bool Success, string Message, OrderResponseDto? Data)> GetOrderDetailsAsync(Guid orderId, Guid salesExecutiveId)
        {
            // Filtering on PlacedBy makes another executive's order, or a deleted one, read as not
            // found; items are included because ToResponseDto maps them.
            var order = await _context.Orders
                .Include(o => o.Items)
                .FirstOrDefaultAsync(o => o.OrderId == orderId && o.PlacedBy == salesExecutiveId && !o.IsDeleted);
            return order == null
                ? (false, "Order not found", null)
                : (true, "Order retrieved successfully", ToResponseDto(order));
        }

        /// <summary>
        /// Items must already be loaded: PlaceOrderOnBehalfAsync builds them in memory and
        /// GetOrderDetailsAsync includes them in its query. CustomerId carries the order's UserId.
        /// </summary>
        private static OrderResponseDto ToResponseDto(Order order)
        {
            return new OrderResponseDto
            {
                OrderId = order.OrderId,
                OrderNumber = order.OrderNumber,
                CustomerId = order.UserId,
                PlacedBy = order.PlacedBy,
                ShippingAddressId = order.ShippingAddressId,
                PaymentMethod = order.PaymentMethod,
                Notes = order.Notes,
                OrderFulFillBy = order.OrderFulFillBy,
                ProofFilePath = order.ProofFilePath,
                TotalAmount = order.TotalAmount,
                PendingAmount = order.PendingAmount,
                PaymentStatus = order.PaymentStatus,
                ApprovalStatus = order.ApprovalStatus,
                CreatedAt = order.CreatedAt,
                Items = order.Items.Select(i => new OrderItemResponseDto
                {
                    OrderItemId = i.OrderItemId,
                    ProductId = i.ProductId,
                    ProductName = i.ProductName,
                    Quantity = i.Quantity,
                    Price = i.Price,
                    DiscountPercentage = i.DiscountPercentage,
                    DiscountedPrice = i.DiscountedPrice,
                    TotalPrice = i.TotalPrice
                }).ToList()
            };
        }
    }
}
