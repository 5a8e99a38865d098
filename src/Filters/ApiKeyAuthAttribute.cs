using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using DorveLia_Models.Common;

namespace VelvoRix.Filters
{
    /// <summary>
    /// The X-API-Key request header must equal ApiSettings:ApiKey; otherwise 401 with the ApiResponse body.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class ApiKeyAuthAttribute : Attribute, IAuthorizationFilter
    {
        public const string HeaderName = "X-API-Key";

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            if (!HasValidApiKey(context.HttpContext))
            {
                context.Result = new UnauthorizedObjectResult(ApiResponse<object>.ErrorResponse("Invalid or missing API key"));
            }
        }

        public static bool HasValidApiKey(HttpContext httpContext)
        {
            var expected = httpContext.RequestServices.GetRequiredService<IConfiguration>()["ApiSettings:ApiKey"];
            return !string.IsNullOrEmpty(expected)
                && httpContext.Request.Headers.TryGetValue(HeaderName, out var provided)
                && provided == expected;
        }
    }
}
