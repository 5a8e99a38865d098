/*
 * Lists every state as DTOs with id, name and code, sorted by name, in one read. An empty table
 * still returns success with an empty list.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.DTOs;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class StateService : IStateService
    {
        private readonly ApplicationDbContext _context;

        public StateService(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<(bool Success, string Message, IEnumerable<StateResponseDto>? Data)> GetAllStatesAsync()
        {
            // Sorting and the projection run in the database, so only the three mapped columns are
            // read.
            var states = await _context.States
                .OrderBy(s => s.StateName)
                .Select(s => new StateResponseDto { StateId = s.StateId, StateName = s.StateName, StateCode = s.StateCode })
                .ToListAsync();
            return (true, "States retrieved successfully", states);
        }
    }
}
