/*
 * Contract for listing every state.
 */
using DorveLia_Models.DTOs;

namespace DorveLia_Services.Interfaces
{
    public interface IStateService
    {
        Task<(bool Success, string Message, IEnumerable<StateResponseDto>? Data)> GetAllStatesAsync();
    }
}
