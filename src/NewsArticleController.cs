/*
 * Serves read-only news article data over HTTP GET, with each action calling the injected article
 * service, which returns a (success, message, data) tuple, and wrapping the outcome in an
 * ApiResponse envelope. A false success flag becomes a 500 for the two list actions and a 404 for
 * the single-article lookup, carrying the service's message. Any thrown exception is logged with
 * the action name and request path, then answered with a fixed 500 message. The class-level
 * ApiKeyAuth attribute applies to all three actions.
 */
using Microsoft.AspNetCore.Mvc;
using DorveLia_DataAccess.ErrorLogging;
using DorveLia_Models.Common;
using DorveLia_Models.DTOs;
using DorveLia_Services.Interfaces;
using VelvoRix.Filters;

namespace VelvoRix.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "NewsArticle", giving routes api/NewsArticle,
    /// api/NewsArticle/published and api/NewsArticle/{articleId}.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [ApiKeyAuth]
    public class NewsArticleController : ControllerBase
    {
        private readonly INewsArticleService _newsArticleService;
        private readonly IErrorLogger _errorLogger;

        public NewsArticleController(
            INewsArticleService newsArticleService,
            IErrorLogger errorLogger)
        {
            _newsArticleService = newsArticleService;
            _errorLogger = errorLogger;
        }

        [HttpGet("published")]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<NewsArticleResponseDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<NewsArticleResponseDto>>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<NewsArticleResponseDto>>>> GetPublishedArticles()
        {
            try
            {
                var (success, message, articles) = await _newsArticleService.GetPublishedArticlesAsync();

                // Unlike GetArticleById, a failed listing is reported as a server error rather
                // than a not-found.
                if (!success)
                {
                    return StatusCode(500, ApiResponse<IEnumerable<NewsArticleResponseDto>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<IEnumerable<NewsArticleResponseDto>>.SuccessResponse(articles, message));
            }
            catch (Exception ex)
            {
                // The log write is awaited before responding, so an exception from the logger
                // itself leaves this catch unhandled.
                await _errorLogger.LogErrorAsync(ex, nameof(GetPublishedArticles), Request.Path);
                // The exception details go only to the log; the client sees this fixed text.
                return StatusCode(500, ApiResponse<IEnumerable<NewsArticleResponseDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Literal segments outrank parameters in routing, so "published" reaches
        /// GetPublishedArticles; a non-Guid value fails binding and gets an automatic 400 from
        /// [ApiController].
        /// </summary>
        [HttpGet("{articleId}")]
        [ProducesResponseType(typeof(ApiResponse<NewsArticleResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<NewsArticleResponseDto>), 404)]
        [ProducesResponseType(typeof(ApiResponse<NewsArticleResponseDto>), 500)]
        public async Task<ActionResult<ApiResponse<NewsArticleResponseDto>>> GetArticleById(Guid articleId)
        {
            try
            {
                var (success, message, article) = await _newsArticleService.GetArticleByIdAsync(articleId);

                if (!success)
                {
                    // Every unsuccessful service result maps to 404 here, whatever its cause.
                    return NotFound(ApiResponse<NewsArticleResponseDto>.ErrorResponse(message));
                }

                return Ok(ApiResponse<NewsArticleResponseDto>.SuccessResponse(article, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, nameof(GetArticleById), Request.Path);
                return StatusCode(500, ApiResponse<NewsArticleResponseDto>.ErrorResponse("An unexpected error occurred"));
            }
        }

        [HttpGet]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<NewsArticleResponseDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<NewsArticleResponseDto>>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<NewsArticleResponseDto>>>> GetAllArticles()
        {
            try
            {
                // Same flow as GetPublishedArticles, differing only in which service query runs.
                var (success, message, articles) = await _newsArticleService.GetAllArticlesAsync();

                if (!success)
                {
                    return StatusCode(500, ApiResponse<IEnumerable<NewsArticleResponseDto>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<IEnumerable<NewsArticleResponseDto>>.SuccessResponse(articles, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, nameof(GetAllArticles), Request.Path);
                return StatusCode(500, ApiResponse<IEnumerable<NewsArticleResponseDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }
    }
}
