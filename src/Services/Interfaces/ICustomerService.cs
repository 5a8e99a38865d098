/*
 * Contract for customer accounts: creating, updating, deleting and fetching customers, two
 * document updates taking different DTOs, and lists with statistics by role, by customer type or
 * awaiting approval. It also covers approving, rejecting, checking whether a mobile number exists
 * and listing doctors for a sales executive. Every method answers a tuple that leads with Success
 * and Message, and most add a nullable Data payload.
 */
using DorveLia_Models.DTOs;

namespace DorveLia_Services.Interfaces
{
    public interface ICustomerService
    {
        /// <summary>
        /// SalesCustomerService passes the sales executive's id as createdBy; its dashboard and
        /// city queries select customers whose CreatedBy equals that id.
        /// </summary>
        Task<(bool Success, string Message, CustomerResponseDto? Data)> CreateCustomerAsync(CreateCustomerDto dto, Guid? createdBy);
        Task<(bool Success, string Message, CustomerResponseDto? Data)> UpdateCustomerAsync(UpdateCustomerDto dto);
        Task<(bool Success, string Message, CustomerResponseDto? Data)> UpdateCustomerDocumentsAsync(UpdateCustomerDocumentsDto dto);
        Task<(bool Success, string Message, CustomerResponseDto? Data)> UpdateCustomerDocumentsFormAsync(UpdateCustomerDocumentsFormDto dto);
        Task<(bool Success, string Message)> DeleteCustomerAsync(Guid userId);
        Task<(bool Success, string Message, CustomerResponseDto? Data)> GetCustomerByIdAsync(Guid userId);
        Task<(bool Success, string Message, IEnumerable<CustomerListDto>? Data)> GetCustomerListWithStatsAsync();
        Task<(bool Success, string Message, IEnumerable<CustomerListDto>? Data)> GetCustomerListByRoleWithStatsAsync(string userRole, Guid? currentUserId);
        Task<(bool Success, string Message, IEnumerable<CustomerListDto>? Data)> GetCustomerListByTypeWithStatsAsync(string customerType);
        Task<(bool Success, string Message, IEnumerable<CustomerListDto>? Data)> GetPendingApprovalsAsync(Guid? salesExecutiveId);
        Task<(bool Success, string Message)> ApproveCustomerAsync(ApproveCustomerDto dto, Guid approverId);
        Task<(bool Success, string Message)> RejectCustomerAsync(RejectCustomerDto dto, Guid rejectorId);
        Task<(bool Success, string Message, bool Exists)> CheckMobileNumberExistsAsync(string mobileNumber);
        Task<(bool Success, string Message, IEnumerable<CustomerResponseDto>? Data)> GetDoctorsBySalesExecutiveAsync(Guid salesExecutiveId);
    }
}
