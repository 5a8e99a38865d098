using DorveLia_Models.Entities;

namespace DorveLia_DataAccess.Repositories
{
    public interface ICustomerRepository
    {
        Task<User?> GetByIdAsync(Guid userId);
    }
}
