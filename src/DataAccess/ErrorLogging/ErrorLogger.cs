using DorveLia_DataAccess.Data;
using DorveLia_Models.Entities;

namespace DorveLia_DataAccess.ErrorLogging
{
    /// <summary>
    /// Writes each logged exception as an ErrorLog row.
    /// </summary>
    public class ErrorLogger : IErrorLogger
    {
        private readonly ApplicationDbContext _context;

        public ErrorLogger(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task LogErrorAsync(Exception ex, string methodName, string? requestPath = null, Guid? userId = null)
        {
            // The failed request may have left unsaved changes on the shared context; drop them so
            // that only the log row is written.
            _context.ChangeTracker.Clear();
            _context.ErrorLogs.Add(new ErrorLog
            {
                MethodName = methodName,
                Message = ex.Message,
                StackTrace = ex.StackTrace,
                RequestPath = requestPath,
                UserId = userId,
                CreatedAt = DateTime.UtcNow
            });
            await _context.SaveChangesAsync();
        }
    }
}
