namespace DorveLia_Models.Entities
{
    /// <summary>
    /// A customer: doctor, pharmacy or DML/CML dealer, with its documents and approval state.
    /// </summary>
    public class User
    {
        public Guid UserId { get; set; }
        public string FullName { get; set; } = string.Empty;
        public string MobileNumber { get; set; } = string.Empty;
        public string? Email { get; set; }
        public string UserRole { get; set; } = string.Empty;
        public string? CustomerType { get; set; }
        public string? CompanyName { get; set; }
        public string? CinNumber { get; set; }
        public string? BillingStreet { get; set; }
        public string? BillingCity { get; set; }
        public string? BillingState { get; set; }
        public string? BillingStateCode { get; set; }
        public string? BillingPincode { get; set; }
        public string? ShippingStreet { get; set; }
        public string? ShippingCity { get; set; }
        public string? ShippingState { get; set; }
        public string? ShippingStateCode { get; set; }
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
        public string? CustomerCode { get; set; }
        public string? EmpCode { get; set; }
        public string? SapCode { get; set; }
        public string? CfaCode { get; set; }
        public string? Division { get; set; }
        public string? DivisionCode { get; set; }

        public string? DoctorRegistrationCertificate { get; set; }
        public string? DrugLicenseFile { get; set; }
        public string? GstCertificateFile { get; set; }
        public string? SignedAgreementFile { get; set; }
        public string? CancelledChequeFile { get; set; }
        public string? RegistrationApplicationFile { get; set; }
        public string? AddressProofFile { get; set; }
        public string? DoctorDeclarationFile { get; set; }
        public string? HospitalRegistrationCertificate { get; set; }

        /// <summary>
        /// "Pending", "Approved" or "Rejected".
        /// </summary>
        public string ApprovalStatus { get; set; } = "Pending";
        public Guid? ApprovedBy { get; set; }
        public DateTime? ApprovedAt { get; set; }
        public string? RejectionReason { get; set; }

        /// <summary>
        /// The user who created the customer; a sales executive's customers are those he created.
        /// </summary>
        public Guid? CreatedBy { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }

        public string? OrderOtp { get; set; }
        public DateTime? OrderOtpExpiresAt { get; set; }
    }
}
