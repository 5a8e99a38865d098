/*
 * Uploads a byte array to an FTP server, reading host, user name, password and port from the
 * FtpSettings section on each call. Each upload opens its own client and connects. It writes the
 * file over any existing one, creates the remote folder when needed and disconnects. It answers
 * true only for a Success status.
 */
using FluentFTP;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    /// <summary>
    /// Uploads files to the FTP server named by FtpSettings.
    /// </summary>
    public class FtpService : IFtpService
    {
        private readonly IConfiguration _configuration;

        public FtpService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public async Task<bool> UploadFileAsync(byte[] content, string fileName, string remoteDirectory)
        {
            var settings = _configuration.GetSection("FtpSettings");
            await using var client = new AsyncFtpClient(
                settings["Host"], settings["Username"], settings["Password"], settings.GetValue("Port", 21));
            await client.Connect();
            // A trailing slash on remoteDirectory is trimmed, so "docs/" and "docs" both give
            // "docs/report.pdf".
            var status = await client.UploadBytes(content, $"{remoteDirectory.TrimEnd('/')}/{fileName}", FtpRemoteExists.Overwrite, createRemoteDir: true);
            await client.Disconnect();
            return status == FtpStatus.Success;
        }
    }
}
