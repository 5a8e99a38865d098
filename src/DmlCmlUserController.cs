/*
 * Serves two read-only GET endpoints that pass lookups to an injected user service and wrap its
 * tuple results in ApiResponse envelopes. Each action awaits the service and maps a false success
 * flag to 400 with the service's message. Otherwise it returns 200 with the list, or with an empty
 * list when the service returns null. Any exception is logged through the error logger, with the
 * action name and request path, before a generic 500 envelope is returned.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using DorveLia_DataAccess.ErrorLogging;
using DorveLia_Models.Common;
using DorveLia_Models.DTOs;
using DorveLia_Services.Interfaces;
using VelvoRix.Filters;

namespace VelvoRix.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [ApiKeyAuth]
    [Authorize]
    public class DmlCmlUserController : ControllerBase
    {
        private readonly IDmlCmlUserService _dmlCmlUserService;
        private readonly IErrorLogger _errorLogger;

        public DmlCmlUserController(
            IDmlCmlUserService dmlCmlUserService,
            IErrorLogger errorLogger)
        {
            _dmlCmlUserService = dmlCmlUserService;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Gets DML/CML users filtered by customer type and city
        /// </summary>
        /// <param name="customerType">Filter by customer type (DML/CML) - optional</param>
        /// <param name="city">Filter by city name - optional</param>
        /// <returns>List of users matching the filter criteria with their details</returns>
        [HttpGet]
        [ProducesResponseType(typeof(ApiResponse<List<DmlCmlUserDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<List<DmlCmlUserDto>>), 400)]
        [ProducesResponseType(typeof(ApiResponse<List<DmlCmlUserDto>>), 500)]
        public async Task<ActionResult<ApiResponse<List<DmlCmlUserDto>>>> GetByCustomerTypeAndCity(
            [FromQuery] string? customerType,
            [FromQuery] string? city)
        {
            try
            {
                // Both filters are forwarded exactly as bound from the query string, so an omitted
                // parameter arrives as null and its meaning is left to the service.
                var (success, message, users) = await _dmlCmlUserService.GetByCustomerTypeAndCityAsync(customerType, city);

                if (!success)
                {
                    return BadRequest(ApiResponse<List<DmlCmlUserDto>>.ErrorResponse(message));
                }

                // Coalescing a null list to an empty one keeps the success payload a list, so
                // clients receive an empty array rather than null data.
                return Ok(ApiResponse<List<DmlCmlUserDto>>.SuccessResponse(users ?? new List<DmlCmlUserDto>(), message));
            }
            catch (Exception ex)
            {
                // Exception details go only to the error logger; the client always gets the same
                // fixed message, whatever was thrown.
                await _errorLogger.LogErrorAsync(ex, "GetByCustomerTypeAndCity", Request.Path);
                return StatusCode(500, ApiResponse<List<DmlCmlUserDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Gets list of cities
        /// </summary>
        /// <returns>List of city names</returns>
        [HttpGet("GetCities")]
        [AllowAnonymous]
        [ProducesResponseType(typeof(ApiResponse<List<string>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<List<string>>), 500)]
        public async Task<ActionResult<ApiResponse<List<string>>>> GetCities()
        {
            try
            {
                // Takes no input and follows the same success-to-200, failure-to-400 mapping as
                // the filtered query, but runs without an authenticated user.
                var (success, message, cities) = await _dmlCmlUserService.GetCitiesAsync();

                if (!success)
                {
                    return BadRequest(ApiResponse<List<string>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<List<string>>.SuccessResponse(cities ?? new List<string>(), message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetCities", Request.Path);
                return StatusCode(500, ApiResponse<List<string>>.ErrorResponse("An unexpected error occurred"));
            }
        }
    }
}
