namespace DorveLia_Services.Interfaces
{
    public interface IFileService
    {
        /// <summary>
        /// Stores the content under the upload folder's subfolder and answers the stored file's path.
        /// </summary>
        Task<string> SaveFileAsync(Stream content, string fileName, string folder);

        /// <summary>
        /// The stored file's content as Base64, or null when there is no such file.
        /// </summary>
        string? GetFileBase64(string filePath);
    }
}
