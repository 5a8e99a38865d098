// Stand-in for the SMS gateway, which the code does not name: instead of sending a text message it
// writes the message and the number it was meant for to the application log.
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class LogSmsService : ISmsService
    {
        private readonly ILogger<LogSmsService> _logger;

        public LogSmsService(ILogger<LogSmsService> logger)
        {
            _logger = logger;
        }

        public Task SendSmsAsync(string mobileNumber, string message)
        {
            _logger.LogInformation("SMS to {MobileNumber}: {Message}", mobileNumber, message);
            return Task.CompletedTask;
        }
    }
}
