/*
 * Contract for uploading bytes under a remote directory and reporting whether it worked.
 */
namespace DorveLia_Services.Interfaces
{
    public interface IFtpService
    {
        Task<bool> UploadFileAsync(byte[] content, string fileName, string remoteDirectory);
    }
}
