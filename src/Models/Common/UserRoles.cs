namespace DorveLia_Models.Common
{
    /// <summary>
    /// Role names as they stand in the tokens' role claim.
    /// </summary>
    public static class UserRoles
    {
        public const string Admin = "Admin";
        public const string Manager = "Manager";
        public const string Auditor = "Auditor";
        public const string SalesExecutive = "SalesExecutive";
        public const string Doctor = "Doctor";

        /// <summary>
        /// Roles whose customer lists are limited to the customers assigned to them.
        /// </summary>
        public static bool IsSalesExecutiveAllowedRoles(string? role)
        {
            return string.Equals(role, SalesExecutive, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Roles that may order on a doctor's behalf after the doctor's OTP.
        /// </summary>
        public static bool IsOtpAllowedRole(string? role)
        {
            return string.Equals(role, SalesExecutive, StringComparison.OrdinalIgnoreCase);
        }
    }
}
