/*
 * Writes uploaded streams to files under a configured root folder and reads files back as Base64
 * text.
 */
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    /// <summary>
    /// Keeps uploaded files on local disk under FileSettings:UploadPath.
    /// </summary>
    public class FileService : IFileService
    {
        private readonly string _root;

        public FileService(IConfiguration configuration, IWebHostEnvironment environment)
        {
            // The root is the content root joined with FileSettings:UploadPath, or with "uploads"
            // when that setting is missing.
            _root = Path.Combine(environment.ContentRootPath, configuration["FileSettings:UploadPath"] ?? "uploads");
        }

        public async Task<string> SaveFileAsync(Stream content, string fileName, string folder)
        {
            var directory = Path.Combine(_root, folder);
            Directory.CreateDirectory(directory);
            // A new GUID prefix keeps names unique, and Path.GetFileName drops any directory part
            // of the given name. The full path is returned.
            var path = Path.Combine(directory, $"{Guid.NewGuid():N}_{Path.GetFileName(fileName)}");
            await using var file = File.Create(path);
            await content.CopyToAsync(file);
            return path;
        }

        public string? GetFileBase64(string filePath)
        {
            // Returns null for an empty path or a file that does not exist.
            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath)
                ? Convert.ToBase64String(File.ReadAllBytes(filePath))
                : null;
        }
    }
}
