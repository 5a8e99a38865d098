/*
 * Reads news articles from the database as response DTOs and never writes. All three public
 * methods pass a query to one private helper, which sorts newest first and projects the columns.
 * So they differ only in the filter applied first. The two list methods report success with an
 * empty list when nothing matches; the by-id lookup reports failure.
 */
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.DTOs;
using DorveLia_Models.Entities;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    public class NewsArticleService : INewsArticleService
    {
        private readonly ApplicationDbContext _context;

        public NewsArticleService(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<(bool Success, string Message, IEnumerable<NewsArticleResponseDto>? Data)> GetPublishedArticlesAsync()
        {
            var articles = await ToDtosAsync(_context.NewsArticles.Where(a => a.IsPublished));
            return (true, "Published articles retrieved successfully", articles);
        }

        public async Task<(bool Success, string Message, IEnumerable<NewsArticleResponseDto>? Data)> GetAllArticlesAsync()
        {
            var articles = await ToDtosAsync(_context.NewsArticles);
            return (true, "Articles retrieved successfully", articles);
        }

        public async Task<(bool Success, string Message, NewsArticleResponseDto? Data)> GetArticleByIdAsync(Guid articleId)
        {
            // The id filter runs in the database; FirstOrDefault on the resulting list gives null
            // when no row matched, which becomes the not-found result.
            var article = (await ToDtosAsync(_context.NewsArticles.Where(a => a.ArticleId == articleId))).FirstOrDefault();
            return article == null
                ? (false, "Article not found", null)
                : (true, "Article retrieved successfully", article);
        }

        /// <summary>
        /// Sorts on PublishedAt, falling back to CreatedAt for articles without one. A draft
        /// created today therefore sorts above an article published last week. The projection into
        /// the DTO is part of the same database query.
        /// </summary>
        private static async Task<List<NewsArticleResponseDto>> ToDtosAsync(IQueryable<NewsArticle> query)
        {
            return await query
                .OrderByDescending(a => a.PublishedAt ?? a.CreatedAt)
                .Select(a => new NewsArticleResponseDto
                {
                    ArticleId = a.ArticleId,
                    Title = a.Title,
                    Content = a.Content,
                    IsPublished = a.IsPublished,
                    PublishedAt = a.PublishedAt,
                    CreatedAt = a.CreatedAt
                })
                .ToListAsync();
        }
    }
}
