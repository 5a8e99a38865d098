namespace DorveLia_DataAccess.ErrorLogging
{
    public interface IErrorLogger
    {
        Task LogErrorAsync(Exception ex, string methodName, string? requestPath = null, Guid? userId = null);
    }
}
