/*
 * Contract for sending a text message to a mobile number.
 */
namespace DorveLia_Services.Interfaces
{
    public interface ISmsService
    {
        Task SendSmsAsync(string mobileNumber, string message);
    }
}
