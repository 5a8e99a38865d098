/*
 * Exposes sales-customer HTTP endpoints that each validate the caller and request, delegate to
 * ISalesCustomerService, and wrap the outcome in ApiResponse. The two GET endpoints read the
 * caller's id (and for cities, role) from HttpContext.Items, where a preceding authentication step
 * is expected to place them, then pass the parsed Guid to the service. The POST endpoint is
 * guarded by an API key and reads no user identity. Every action catches any exception, records it
 * through IErrorLogger, and returns a 500 response.
 */
using Microsoft.AspNetCore.Mvc;
using DorveLia_DataAccess.ErrorLogging;
using DorveLia_Models.Common;
using DorveLia_Models.DTOs;
using DorveLia_Services.Interfaces;
using VelvoRix.Filters;
using CustomerResponseDto = DorveLia_Models.DTOs.CustomerResponseDto;

namespace VelvoRix.Controllers;

/// <summary>
/// The [controller] token resolves to the class name minus "Controller", so the routes are
/// api/SalesCustomer, api/SalesCustomer/dashboard and api/SalesCustomer/cities.
/// </summary>
[Route("api/[controller]")]
[ApiController]

public class SalesCustomerController : ControllerBase
{
    private readonly ISalesCustomerService _salesCustomerService;
    private readonly IErrorLogger _errorLogger;

    public SalesCustomerController(ISalesCustomerService salesCustomerService, IErrorLogger errorLogger)
    {
        _salesCustomerService = salesCustomerService;
        _errorLogger = errorLogger;
    }

    /// <summary>
    /// Gets sales dashboard statistics for the authenticated sales executive
    /// </summary>
    /// <param name="filter">Optional filters for date range</param>
    /// <returns>Dashboard statistics including customer count and orders metrics</returns>
    [HttpGet("dashboard")]
    [CombinedAuth]
    [ProducesResponseType(typeof(ApiResponse<SalesDashboardDto>), 200)]
    [ProducesResponseType(typeof(ApiResponse<object>), 400)]
    [ProducesResponseType(typeof(ApiResponse<object>), 401)]
    [ProducesResponseType(typeof(ApiResponse<object>), 403)]
    [ProducesResponseType(typeof(ApiResponse<object>), 500)]
    public async Task<ActionResult<ApiResponse<SalesDashboardDto>>> GetDashboard([FromQuery] OrderFilterDto filter)
    {
        // Any exception thrown below, including one from the service, is logged and turned into a
        // 500 response.
        try
        {
            // Extract UserId and UserRole from HttpContext items
            var userIdFromToken = HttpContext.Items["UserId"]?.ToString();
            var userRole = HttpContext.Items["UserRole"]?.ToString();

            // A missing, empty or non-Guid value such as "abc" ends the request with 401 before
            // the service is called.
            if (string.IsNullOrEmpty(userIdFromToken) || !Guid.TryParse(userIdFromToken, out Guid userId))
            {
                return Unauthorized(ApiResponse<object>.ErrorResponse("User authentication failed", new List<string> { "Invalid user ID in token" }));
            }

            // Validate date range if provided
            if (filter?.OrderDateStart.HasValue == true && filter.OrderDateEnd.HasValue)
            {
                // This is reached only when both dates are present; a null filter skips it because
                // the ?. yields null, which is not == true. Equal start and end dates pass, so
                // only a start later than the end is rejected.
                if (filter.OrderDateStart > filter.OrderDateEnd)
                {
                    return BadRequest(ApiResponse<object>.ErrorResponse("Invalid date range", new List<string> { "Start date cannot be greater than end date" }));
                }
            }

            // The filter is passed on as received, so the service may get null when no query
            // values bind.
            var result = await _salesCustomerService.GetDashboardStatsAsync(userId, filter);

            if (!result.Success)
            {
                // A service-side failure is reported as 500, with the service message used as both
                // the summary and the single error entry.
                return StatusCode(500, ApiResponse<SalesDashboardDto>.ErrorResponse(result.Message, new List<string> { result.Message }));
            }

            return Ok(ApiResponse<SalesDashboardDto>.SuccessResponse(result.Data, result.Message));
        }
        catch (Exception ex)
        {
            // The logged path is a fixed string, not the actual request path.
            await _errorLogger.LogErrorAsync(ex, "GetDashboard", "/api/salescustomer/dashboard");
            return StatusCode(500, ApiResponse<object>.ErrorResponse("An error occurred while retrieving dashboard statistics", new List<string> { ex.Message }));
        }
    }

    /// <summary>
    /// This endpoint uses API-key auth rather than the user token, so it never reads UserId or
    /// UserRole.
    /// </summary>
    [HttpPost]
    [ApiKeyAuth]
    [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 200)]
    [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 400)]
    [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 500)]
    public async Task<ActionResult<ApiResponse<CustomerResponseDto>>> CreateSalesCustomer([FromBody] CreateSalesCustomerDto dto)
    {
        try
        {
            if (!ModelState.IsValid)
            {
                // Flattens every property's errors into one list, so a body with two invalid
                // fields yields two messages.
                var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse("Validation failed", errors));
            }

            var (success, message, data) = await _salesCustomerService.CreateSalesCustomerAsync(dto);
            if (!success)
            {
                // Unlike the GET endpoints, a service failure here is treated as a client error
                // and returns 400.
                return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
            }

            return Ok(ApiResponse<CustomerResponseDto>.SuccessResponse(data, message));
        }
        catch (Exception ex)
        {
            // Request.Path records the path as actually requested.
            await _errorLogger.LogErrorAsync(ex, "CreateSalesCustomer", Request.Path);
            // Only a generic message is returned here; the exception text goes to the log alone.
            return StatusCode(500, ApiResponse<CustomerResponseDto>.ErrorResponse("An unexpected error occurred"));
        }
    }

    /// <summary>
    /// Gets all cities within a specific state where the authenticated sales executive has existing customers.
    /// </summary>
    /// <param name="state">The state name to get cities from.</param>
    /// <returns>Returns a distinct list of city names from customers of the authenticated user in the given state.</returns>
    [HttpGet("cities")]
    [CombinedAuth]
    [ProducesResponseType(typeof(ApiResponse<IEnumerable<string>>), 200)]
    [ProducesResponseType(typeof(ApiResponse<object>), 401)]
    [ProducesResponseType(typeof(ApiResponse<object>), 403)]
    [ProducesResponseType(typeof(ApiResponse<object>), 500)]
    public async Task<ActionResult<ApiResponse<IEnumerable<string>>>> GetCities([FromQuery] string state)
    {
        try
        {
            // Extract UserId from HttpContext items
            var userIdFromToken = HttpContext.Items["UserId"]?.ToString();
            var userRole = HttpContext.Items["UserRole"]?.ToString();

            if (string.IsNullOrEmpty(userIdFromToken) || !Guid.TryParse(userIdFromToken, out var userId))
            {
                return Unauthorized(ApiResponse<object>.ErrorResponse("User authentication failed", new List<string> { "Invalid user ID in token" }));
            }

            // Additional role check to ensure user has sales executive role
            if (!UserRoles.IsSalesExecutiveAllowedRoles(userRole ?? ""))
            {
                // A null role becomes "" before the check. The role check runs after the id check,
                // so a bad id yields 401 even when the role would also fail.
                return StatusCode(403, ApiResponse<object>.ErrorResponse("Access denied", new List<string> { "Sales Executives role required" }));
            }

            // Null or empty state is rejected, but whitespace-only text passes through to the
            // service.
            if (string.IsNullOrEmpty(state))
            {
                return BadRequest(ApiResponse<object>.ErrorResponse("Invalid request", new List<string> { "State parameter is required" }));
            }

            var (success, message, cities) = await _salesCustomerService.GetCitiesByStateAsync(userId, state);

            if (!success)
            {
                return StatusCode(500, ApiResponse<IEnumerable<string>>.ErrorResponse(message));
            }

            // On success the city list and the service message are returned together with 200.
            return Ok(ApiResponse<IEnumerable<string>>.SuccessResponse(cities, message));
        }
        catch (Exception ex)
        {
            await _errorLogger.LogErrorAsync(ex, "GetCities", "/api/salescustomer/cities");
            // Unlike CreateSalesCustomer, the exception message is included in the error list of
            // the response.
            return StatusCode(500, ApiResponse<object>.ErrorResponse("An error occurred while retrieving cities", new List<string> { ex.Message }));
        }
    }
}
