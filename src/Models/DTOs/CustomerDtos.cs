using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace DorveLia_Models.DTOs
{
    public class CreateCustomerDto
    {
        [Required(ErrorMessage = "Full name is required")]
        [StringLength(200)]
        public string FullName { get; set; } = string.Empty;

        [Required(ErrorMessage = "Mobile number is required")]
        [RegularExpression(@"^[6-9]\d{9}$", ErrorMessage = "Mobile number must be a valid 10-digit Indian number")]
        public string MobileNumber { get; set; } = string.Empty;

        [EmailAddress(ErrorMessage = "Email is not valid")]
        public string? Email { get; set; }

        [Required(ErrorMessage = "User role is required")]
        public string UserRole { get; set; } = string.Empty;

        public string? CustomerType { get; set; }
        public string? CompanyName { get; set; }
        public string? CinNumber { get; set; }
        public string? BillingCity { get; set; }
        public string? BillingState { get; set; }
        public string? BillingStateCode { get; set; }

        [RegularExpression(@"^\d{6}$", ErrorMessage = "Billing pincode must be 6 digits")]
        public string? BillingPincode { get; set; }

        public string? ShippingStreet { get; set; }
        public string? ShippingCity { get; set; }
        public string? ShippingState { get; set; }
        public string? ShippingStateCode { get; set; }

        [RegularExpression(@"^\d{6}$", ErrorMessage = "Shipping pincode must be 6 digits")]
        public string? ShippingPincode { get; set; }

        public string? DoctorRegistrationNumber { get; set; }
        public string? DrugLicenseNumber { get; set; }
        public string? GstNumber { get; set; }
        public string? PanNumber { get; set; }
        public string? AadhaarNumber { get; set; }
        public string? HospitalRegistrationNumber { get; set; }
        public bool HasCompositionScheme { get; set; }
        public DateTime? LicenseValidDate { get; set; }
        public string? AssociateDoctorName { get; set; }
        public string? Division { get; set; }
    }

    public class UpdateCustomerDto : CreateCustomerDto
    {
        [Required(ErrorMessage = "User ID is required")]
        public Guid UserId { get; set; }
    }

    public class CreateSalesCustomerDto : CreateCustomerDto
    {
        [Required(ErrorMessage = "Sales executive ID is required")]
        public Guid SalesExecutiveId { get; set; }
    }

    public class CustomerResponseDto : CreateCustomerDto
    {
        public Guid UserId { get; set; }
        public string ApprovalStatus { get; set; } = string.Empty;
        public string? RejectionReason { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime CreatedAt { get; set; }

        public string? DoctorRegistrationCertificate { get; set; }
        public string? DrugLicenseFile { get; set; }
        public string? GstCertificateFile { get; set; }
        public string? SignedAgreementFile { get; set; }
        public string? CancelledChequeFile { get; set; }
        public string? RegistrationApplicationFile { get; set; }
        public string? AddressProofFile { get; set; }
        public string? DoctorDeclarationFile { get; set; }
        public string? HospitalRegistrationCertificate { get; set; }

        public string? DoctorRegistrationCertificateBase64 { get; set; }
        public string? DrugLicenseFileBase64 { get; set; }
        public string? GstCertificateFileBase64 { get; set; }
        public string? SignedAgreementFileBase64 { get; set; }
        public string? CancelledChequeFileBase64 { get; set; }
        public string? RegistrationApplicationFileBase64 { get; set; }
        public string? AddressProofFileBase64 { get; set; }
        public string? DoctorDeclarationFileBase64 { get; set; }
        public string? HospitalRegistrationCertificateBase64 { get; set; }
    }

    /// <summary>
    /// Documents as Base64 text; a document left out keeps its stored file.
    /// </summary>
    public class UpdateCustomerDocumentsDto
    {
        [Required(ErrorMessage = "User ID is required")]
        public Guid UserId { get; set; }

        public string? DoctorRegistrationCertificateBase64 { get; set; }
        public string? DrugLicenseFileBase64 { get; set; }
        public string? GstCertificateFileBase64 { get; set; }
        public string? SignedAgreementFileBase64 { get; set; }
        public string? CancelledChequeFileBase64 { get; set; }
        public string? RegistrationApplicationFileBase64 { get; set; }
        public string? AddressProofFileBase64 { get; set; }
        public string? DoctorDeclarationFileBase64 { get; set; }
        public string? HospitalRegistrationCertificateBase64 { get; set; }
    }

    /// <summary>
    /// Documents as multipart files; a document left out keeps its stored file.
    /// </summary>
    public class UpdateCustomerDocumentsFormDto
    {
        [Required(ErrorMessage = "User ID is required")]
        public Guid UserId { get; set; }

        public IFormFile? DoctorRegistrationCertificate { get; set; }
        public IFormFile? DrugLicenseFile { get; set; }
        public IFormFile? GstCertificateFile { get; set; }
        public IFormFile? SignedAgreementFile { get; set; }
        public IFormFile? CancelledChequeFile { get; set; }
        public IFormFile? RegistrationApplicationFile { get; set; }
        public IFormFile? AddressProofFile { get; set; }
        public IFormFile? DoctorDeclarationFile { get; set; }
        public IFormFile? HospitalRegistrationCertificate { get; set; }
    }

    public class CustomerListDto
    {
        public Guid UserId { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string MobileNumber { get; set; } = string.Empty;
        public string UserRole { get; set; } = string.Empty;
        public string? CustomerType { get; set; }
        public string? City { get; set; }
        public string ApprovalStatus { get; set; } = string.Empty;
        public int TotalOrders { get; set; }
        public decimal TotalOrderAmount { get; set; }
        public decimal PendingAmount { get; set; }
    }

    public class ApproveCustomerDto
    {
        [Required(ErrorMessage = "User ID is required")]
        public Guid UserId { get; set; }
    }

    public class RejectCustomerDto
    {
        [Required(ErrorMessage = "User ID is required")]
        public Guid UserId { get; set; }

        [Required(ErrorMessage = "Rejection reason is required")]
        public string Reason { get; set; } = string.Empty;
    }

    public class DmlCmlUserDto
    {
        public Guid UserId { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string? CompanyName { get; set; }
        public string? CustomerType { get; set; }
        public string? City { get; set; }
        public string? State { get; set; }
        public string MobileNumber { get; set; } = string.Empty;
        public string? DrugLicenseNumber { get; set; }
        public string? GstNumber { get; set; }
    }

    public class ShippingAddressDto
    {
        public Guid AddressId { get; set; }
        public Guid UserId { get; set; }
        public string Street { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string State { get; set; } = string.Empty;
        public string? StateCode { get; set; }
        public string Pincode { get; set; } = string.Empty;
    }

    public class AddShippingAddressDto
    {
        [Required(ErrorMessage = "Street is required")]
        public string Street { get; set; } = string.Empty;

        [Required(ErrorMessage = "City is required")]
        public string City { get; set; } = string.Empty;

        [Required(ErrorMessage = "State is required")]
        public string State { get; set; } = string.Empty;

        public string? StateCode { get; set; }

        [Required(ErrorMessage = "Pincode is required")]
        [RegularExpression(@"^\d{6}$", ErrorMessage = "Pincode must be 6 digits")]
        public string Pincode { get; set; } = string.Empty;
    }

    public class UpdateShippingAddressDto : AddShippingAddressDto
    {
        [Required(ErrorMessage = "Address ID is required")]
        public Guid AddressId { get; set; }
    }
}
