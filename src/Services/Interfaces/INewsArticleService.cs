/*
 * Contract for reading news articles: only the published ones, all of them, or one by id.
 */
using DorveLia_Models.DTOs;

namespace DorveLia_Services.Interfaces
{
    public interface INewsArticleService
    {
        Task<(bool Success, string Message, IEnumerable<NewsArticleResponseDto>? Data)> GetPublishedArticlesAsync();
        Task<(bool Success, string Message, IEnumerable<NewsArticleResponseDto>? Data)> GetAllArticlesAsync();
        Task<(bool Success, string Message, NewsArticleResponseDto? Data)> GetArticleByIdAsync(Guid articleId);
    }
}
