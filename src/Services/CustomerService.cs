/*
 * Manages customer User records. It creates and updates them from DTOs with a check that the
 * mobile number is unique, attaches document files, approves or rejects customers, deletes them,
 * and lists them with order totals. Both document methods turn their input into a map from a User
 * property name to a stream and a file name. SaveDocumentsAsync writes each stream through
 * IFileService and uses reflection to store the returned path on the property named by the key.
 * The listing methods share ToListWithStatsAsync, and approval and rejection share
 * SetApprovalAsync.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class CustomerService : ICustomerService
    {
        /// <summary>
        /// Documents are stored in a subfolder named after the user id inside this folder, relative
        /// to IFileService's root.
        /// </summary>
        private const string DocumentsFolder = "CustomerDocuments";

        private readonly ApplicationDbContext _context;
        private readonly IFileService _fileService;

        public CustomerService(ApplicationDbContext context, IFileService fileService)
        {
            _context = context;
            _fileService = fileService;
        }

        public async Task<(bool Success, string Message, CustomerResponseDto? Data)> CreateCustomerAsync(CreateCustomerDto dto, Guid? createdBy)
        {
            // The mobile number is unique across all users, whatever their role or type.
            if (await _context.Users.AnyAsync(u => u.MobileNumber == dto.MobileNumber))
            {
                return (false, "A customer with this mobile number already exists", null);
            }

            // CreatedBy is the acting user, or null when there is none. The approval status is not
            // set here, so it keeps the entity's initial value.
            var user = new User { UserId = Guid.NewGuid(), CreatedBy = createdBy, CreatedAt = DateTime.UtcNow };
            ApplyDetails(dto, user);
            _context.Users.Add(user);
            await _context.SaveChangesAsync();
            return (true, "Customer created successfully", ToResponseDto(user));
        }

        public async Task<(bool Success, string Message, CustomerResponseDto? Data)> UpdateCustomerAsync(UpdateCustomerDto dto)
        {
            var user = await _context.Users.FindAsync(dto.UserId);
            if (user == null)
            {
                return (false, "Customer not found", null);
            }
            // The user's own row is excluded, so keeping the same number passes this check.
            if (await _context.Users.AnyAsync(u => u.MobileNumber == dto.MobileNumber && u.UserId != dto.UserId))
            {
                return (false, "Another customer already uses this mobile number", null);
            }

            // UpdateCustomerDto is accepted here as a CreateCustomerDto, so every detail field is
            // overwritten from the dto. Approval, document and creation fields are left untouched.
            ApplyDetails(dto, user);
            user.UpdatedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
            return (true, "Customer updated successfully", ToResponseDto(user));
        }

        /// <summary>
        /// Decodes each supplied Base64 document and hands all of them to SaveDocumentsAsync.
        /// </summary>
        public async Task<(bool Success, string Message, CustomerResponseDto? Data)> UpdateCustomerDocumentsAsync(UpdateCustomerDocumentsDto dto)
        {
            // The keys are User property names taken with nameof. SaveDocumentsAsync resolves them
            // with reflection, so renaming a property keeps both sides in step.
            var documents = new Dictionary<string, string?>
            {
                [nameof(User.DoctorRegistrationCertificate)] = dto.DoctorRegistrationCertificateBase64,
                [nameof(User.DrugLicenseFile)] = dto.DrugLicenseFileBase64,
                [nameof(User.GstCertificateFile)] = dto.GstCertificateFileBase64,
                [nameof(User.SignedAgreementFile)] = dto.SignedAgreementFileBase64,
                [nameof(User.CancelledChequeFile)] = dto.CancelledChequeFileBase64,
                [nameof(User.RegistrationApplicationFile)] = dto.RegistrationApplicationFileBase64,
                [nameof(User.AddressProofFile)] = dto.AddressProofFileBase64,
                [nameof(User.DoctorDeclarationFile)] = dto.DoctorDeclarationFileBase64,
                [nameof(User.HospitalRegistrationCertificate)] = dto.HospitalRegistrationCertificateBase64
            };

            var files = new Dictionary<string, (Stream Content, string FileName)>();
            // Null or blank entries are skipped, so documents that are not supplied keep their
            // existing paths.
            foreach (var (name, base64) in documents.Where(d => !string.IsNullOrWhiteSpace(d.Value)))
            {
                // A buffer as long as the Base64 text is always large enough, because decoding
                // shrinks it to about three quarters (for example, 8 characters give at most 6
                // bytes). length reports the real number of bytes.
                var bytes = new byte[base64!.Length];
                // One invalid entry rejects the whole call before any file is written.
                if (!Convert.TryFromBase64String(base64, bytes, out var length))
                {
                    return (false, $"{name} is not valid Base64 content", null);
                }
                // The stored file name is just the property name, without any extension.
                files[name] = (new MemoryStream(bytes, 0, length), name);
            }
            return await SaveDocumentsAsync(dto.UserId, files);
        }

        /// <summary>
        /// Same as the Base64 variant, but the documents arrive as uploaded form files.
        /// </summary>
        public async Task<(bool Success, string Message, CustomerResponseDto? Data)> UpdateCustomerDocumentsFormAsync(UpdateCustomerDocumentsFormDto dto)
        {
            var documents = new Dictionary<string, IFormFile?>
            {
                [nameof(User.DoctorRegistrationCertificate)] = dto.DoctorRegistrationCertificate,
                [nameof(User.DrugLicenseFile)] = dto.DrugLicenseFile,
                [nameof(User.GstCertificateFile)] = dto.GstCertificateFile,
                [nameof(User.SignedAgreementFile)] = dto.SignedAgreementFile,
                [nameof(User.CancelledChequeFile)] = dto.CancelledChequeFile,
                [nameof(User.RegistrationApplicationFile)] = dto.RegistrationApplicationFile,
                [nameof(User.AddressProofFile)] = dto.AddressProofFile,
                [nameof(User.DoctorDeclarationFile)] = dto.DoctorDeclarationFile,
                [nameof(User.HospitalRegistrationCertificate)] = dto.HospitalRegistrationCertificate
            };

            // Skips missing and zero-length uploads. The name joins the key and the uploaded name,
            // so key DrugLicenseFile with the upload "lic.pdf" gives "DrugLicenseFile_lic.pdf".
            var files = documents
                .Where(d => d.Value != null && d.Value.Length > 0)
                .ToDictionary(d => d.Key, d => (d.Value!.OpenReadStream(), $"{d.Key}_{d.Value.FileName}"));
            return await SaveDocumentsAsync(dto.UserId, files);
        }

        /// <summary>
        /// Stores each provided document and records its path on the customer property of the same name.
        /// </summary>
        private async Task<(bool Success, string Message, CustomerResponseDto? Data)> SaveDocumentsAsync(Guid userId, Dictionary<string, (Stream Content, string FileName)> files)
        {
            // The user is checked before the file count, so an unknown user reports "Customer not
            // found" even when no files were sent.
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
            {
                return (false, "Customer not found", null);
            }
            if (files.Count == 0)
            {
                return (false, "No documents provided", null);
            }

            foreach (var (name, file) in files)
            {
                // Disposes each stream after its copy has finished.
                await using var content = file.Content;
                // Stores whatever path IFileService returns, under the per-user folder.
                var path = await _fileService.SaveFileAsync(content, file.FileName, Path.Combine(DocumentsFolder, userId.ToString()));
                // The ! assumes every key names a User property, which holds because the keys come
                // from nameof(User...). If a save throws partway through, the earlier files stay
                // on disk but no database change is saved.
                typeof(User).GetProperty(name)!.SetValue(user, path);
            }
            user.UpdatedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
            return (true, "Documents updated successfully", ToResponseDto(user));
        }

        /// <summary>
        /// Removes the row itself; files already stored for the customer are not deleted here.
        /// </summary>
        public async Task<(bool Success, string Message)> DeleteCustomerAsync(Guid userId)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
            {
                return (false, "Customer not found");
            }

            _context.Users.Remove(user);
            await _context.SaveChangesAsync();
            return (true, "Customer deleted successfully");
        }

        public async Task<(bool Success, string Message, CustomerResponseDto? Data)> GetCustomerByIdAsync(Guid userId)
        {
            var user = await _context.Users.FindAsync(userId);
            return user == null
                ? (false, "Customer not found", null)
                : (true, "Customer retrieved successfully", ToResponseDto(user));
        }

        /// <summary>
        /// Lists every user, whatever their role or type.
        /// </summary>
        public async Task<(bool Success, string Message, IEnumerable<CustomerListDto>? Data)> GetCustomerListWithStatsAsync()
        {
            return (true, "Customers retrieved successfully", await ToListWithStatsAsync(_context.Users));
        }

        public async Task<(bool Success, string Message, IEnumerable<CustomerListDto>? Data)> GetCustomerListByRoleWithStatsAsync(string userRole, Guid? currentUserId)
        {
            // Leaves out the calling user. A null currentUserId leaves out nobody.
            var query = _context.Users.Where(u => u.UserRole == userRole && u.UserId != currentUserId);
            return (true, "Customers retrieved successfully", await ToListWithStatsAsync(query));
        }

        public async Task<(bool Success, string Message, IEnumerable<CustomerListDto>? Data)> GetCustomerListByTypeWithStatsAsync(string customerType)
        {
            var query = _context.Users.Where(u => u.CustomerType == customerType);
            return (true, "Customers retrieved successfully", await ToListWithStatsAsync(query));
        }

        public async Task<(bool Success, string Message, IEnumerable<CustomerListDto>? Data)> GetPendingApprovalsAsync(Guid? salesExecutiveId)
        {
            // With a salesExecutiveId, only the pending customers that executive created are
            // listed; without one, all pending customers are listed.
            var query = _context.Users.Where(u => u.ApprovalStatus == "Pending");
            if (salesExecutiveId.HasValue)
            {
                query = query.Where(u => u.CreatedBy == salesExecutiveId);
            }
            return (true, "Pending approvals retrieved successfully", await ToListWithStatsAsync(query));
        }

        public async Task<(bool Success, string Message)> ApproveCustomerAsync(ApproveCustomerDto dto, Guid approverId)
        {
            return await SetApprovalAsync(dto.UserId, approverId, "Approved", null);
        }

        public async Task<(bool Success, string Message)> RejectCustomerAsync(RejectCustomerDto dto, Guid rejectorId)
        {
            return await SetApprovalAsync(dto.UserId, rejectorId, "Rejected", dto.Reason);
        }

        /// <summary>
        /// Refuses to repeat the current decision (for example "Customer is already approved") but
        /// allows switching between Approved and Rejected. ApprovedBy and ApprovedAt record whoever
        /// decided, also for a rejection. Approving passes a null reason, which clears any earlier
        /// rejection reason.
        /// </summary>
        private async Task<(bool Success, string Message)> SetApprovalAsync(Guid userId, Guid decidedBy, string status, string? reason)
        {
            var user = await _context.Users.FindAsync(userId);
            if (user == null)
            {
                return (false, "Customer not found");
            }
            if (user.ApprovalStatus == status)
            {
                return (false, $"Customer is already {status.ToLowerInvariant()}");
            }

            user.ApprovalStatus = status;
            user.ApprovedBy = decidedBy;
            user.ApprovedAt = DateTime.UtcNow;
            user.RejectionReason = reason;
            user.UpdatedAt = DateTime.UtcNow;
            await _context.SaveChangesAsync();
            return (true, $"Customer {status.ToLowerInvariant()} successfully");
        }

        public async Task<(bool Success, string Message, bool Exists)> CheckMobileNumberExistsAsync(string mobileNumber)
        {
            var exists = await _context.Users.AnyAsync(u => u.MobileNumber == mobileNumber);
            // Success is always true; the answer is carried by Exists.
            return (true, exists ? "Mobile number is already registered" : "Mobile number is available", exists);
        }

        public async Task<(bool Success, string Message, IEnumerable<CustomerResponseDto>? Data)> GetDoctorsBySalesExecutiveAsync(Guid salesExecutiveId)
        {
            // Lists the doctors created by the given sales executive, sorted by name.
            var doctors = await _context.Users
                .Where(u => u.CreatedBy == salesExecutiveId && u.UserRole == DorveLia_Models.Common.UserRoles.Doctor)
                .OrderBy(u => u.FullName)
                .ToListAsync();
            return (true, "Doctors retrieved successfully", doctors.Select(ToResponseDto).ToList());
        }

        /// <summary>
        /// Runs two queries: one for the users, sorted by name, and one for all their non-deleted
        /// orders; then it totals the orders per user in memory. A user with orders of 100 and 50,
        /// with pending amounts 0 and 50, gets TotalOrders 2, TotalOrderAmount 150 and
        /// PendingAmount 50. A user with no orders gets zeros.
        /// </summary>
        private async Task<IEnumerable<CustomerListDto>> ToListWithStatsAsync(IQueryable<User> query)
        {
            var users = await query.OrderBy(u => u.FullName).ToListAsync();
            var userIds = users.Select(u => u.UserId).ToList();
            var orders = await _context.Orders.Where(o => !o.IsDeleted && userIds.Contains(o.UserId)).ToListAsync();

            return users.Select(u =>
            {
                var customerOrders = orders.Where(o => o.UserId == u.UserId).ToList();
                return new CustomerListDto
                {
                    UserId = u.UserId,
                    FullName = u.FullName,
                    MobileNumber = u.MobileNumber,
                    UserRole = u.UserRole,
                    CustomerType = u.CustomerType,
                    City = u.BillingCity,
                    ApprovalStatus = u.ApprovalStatus,
                    TotalOrders = customerOrders.Count,
                    TotalOrderAmount = customerOrders.Sum(o => o.TotalAmount),
                    PendingAmount = customerOrders.Sum(o => o.PendingAmount)
                };
            }).ToList();
        }

        /// <summary>
        /// Copies the profile and compliance fields only; approval status, document paths and audit
        /// fields are never changed here.
        /// </summary>
        private static void ApplyDetails(CreateCustomerDto dto, User user)
        {
            user.FullName = dto.FullName;
            user.MobileNumber = dto.MobileNumber;
            user.Email = dto.Email;
            user.UserRole = dto.UserRole;
            user.CustomerType = dto.CustomerType;
            user.CompanyName = dto.CompanyName;
            user.CinNumber = dto.CinNumber;
            user.BillingCity = dto.BillingCity;
            user.BillingState = dto.BillingState;
            user.BillingStateCode = dto.BillingStateCode;
            user.BillingPincode = dto.BillingPincode;
            user.ShippingStreet = dto.ShippingStreet;
            user.ShippingCity = dto.ShippingCity;
            user.ShippingState = dto.ShippingState;
            user.ShippingStateCode = dto.ShippingStateCode;
            user.ShippingPincode = dto.ShippingPincode;
            user.DoctorRegistrationNumber = dto.DoctorRegistrationNumber;
            user.DrugLicenseNumber = dto.DrugLicenseNumber;
            user.GstNumber = dto.GstNumber;
            user.PanNumber = dto.PanNumber;
            user.AadhaarNumber = dto.AadhaarNumber;
            user.HospitalRegistrationNumber = dto.HospitalRegistrationNumber;
            user.HasCompositionScheme = dto.HasCompositionScheme;
            user.LicenseValidDate = dto.LicenseValidDate;
            user.AssociateDoctorName = dto.AssociateDoctorName;
            user.Division = dto.Division;
        }

        /// <summary>
        /// Returns the stored document paths, not the file contents.
        /// </summary>
        internal static CustomerResponseDto ToResponseDto(User user)
        {
            return new CustomerResponseDto
            {
                UserId = user.UserId,
                FullName = user.FullName,
                MobileNumber = user.MobileNumber,
                Email = user.Email,
                UserRole = user.UserRole,
                CustomerType = user.CustomerType,
                CompanyName = user.CompanyName,
                CinNumber = user.CinNumber,
                BillingCity = user.BillingCity,
                BillingState = user.BillingState,
                BillingStateCode = user.BillingStateCode,
                BillingPincode = user.BillingPincode,
                ShippingStreet = user.ShippingStreet,
                ShippingCity = user.ShippingCity,
                ShippingState = user.ShippingState,
                ShippingStateCode = user.ShippingStateCode,
                ShippingPincode = user.ShippingPincode,
                DoctorRegistrationNumber = user.DoctorRegistrationNumber,
                DrugLicenseNumber = user.DrugLicenseNumber,
                GstNumber = user.GstNumber,
                PanNumber = user.PanNumber,
                AadhaarNumber = user.AadhaarNumber,
                HospitalRegistrationNumber = user.HospitalRegistrationNumber,
                HasCompositionScheme = user.HasCompositionScheme,
                LicenseValidDate = user.LicenseValidDate,
                AssociateDoctorName = user.AssociateDoctorName,
                Division = user.Division,
                ApprovalStatus = user.ApprovalStatus,
                RejectionReason = user.RejectionReason,
                CreatedBy = user.CreatedBy,
                CreatedAt = user.CreatedAt,
                DoctorRegistrationCertificate = user.DoctorRegistrationCertificate,
                DrugLicenseFile = user.DrugLicenseFile,
                GstCertificateFile = user.GstCertificateFile,
                SignedAgreementFile = user.SignedAgreementFile,
                CancelledChequeFile = user.CancelledChequeFile,
                RegistrationApplicationFile = user.RegistrationApplicationFile,
                AddressProofFile = user.AddressProofFile,
                DoctorDeclarationFile = user.DoctorDeclarationFile,
                HospitalRegistrationCertificate = user.HospitalRegistrationCertificate
            };
        }
    }
}
