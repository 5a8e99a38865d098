using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using DorveLia_Models.Common;

namespace VelvoRix.Filters
{
    /// <summary>
    /// Requires both the API key and a valid bearer token, then hands the token's user id and role
    /// to the action through HttpContext.Items["UserId"] and ["UserRole"].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class CombinedAuthAttribute : Attribute, IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var httpContext = context.HttpContext;
            if (!ApiKeyAuthAttribute.HasValidApiKey(httpContext))
            {
                context.Result = new UnauthorizedObjectResult(ApiResponse<object>.ErrorResponse("Invalid or missing API key"));
                return;
            }

            var result = await httpContext.AuthenticateAsync(JwtBearerDefaults.AuthenticationScheme);
            if (!result.Succeeded || result.Principal == null)
            {
                context.Result = new UnauthorizedObjectResult(ApiResponse<object>.ErrorResponse("Invalid or missing bearer token"));
                return;
            }

            httpContext.User = result.Principal;
            httpContext.Items["UserId"] = result.Principal.FindFirst(ClaimTypes.NameIdentifier)?.Value;
            httpContext.Items["UserRole"] = result.Principal.FindFirst(ClaimTypes.Role)?.Value;
        }
    }
}
