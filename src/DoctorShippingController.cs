/*
 * Lets a signed-in doctor list, add, update and delete their own shipping addresses through an
 * injected profile service. The caller's identity comes from the NameIdentifier claim, parsed as a
 * Guid by a shared helper. The list, add and update actions compare that id with the route userId
 * and return 403 on a mismatch before touching the service. Delete instead passes the
 * claim-derived id straight to the service. Add and update also check model state and answer 400
 * with the collected validation messages. Exceptions are logged with the relevant user id and
 * answered with a generic 500.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using DorveLia_DataAccess.ErrorLogging;
using DorveLia_Models.Common;
using DorveLia_Models.DTOs;
using DorveLia_Services.Interfaces;
using VelvoRix.Filters;

namespace VelvoRix.Controllers
{
    // ---------- Separate Controllers for each entity ----------

    [Route("api/doctor-shipping")]
    [ApiController]
    [ApiKeyAuth]
    [Authorize]
    public class DoctorShippingController : ControllerBase
    {
        private readonly IProfileService _profileService;
        private readonly IErrorLogger _errorLogger;

        public DoctorShippingController(IProfileService profileService, IErrorLogger errorLogger)
        {
            _profileService = profileService;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Returns null when the NameIdentifier claim is missing or not a valid Guid; for example,
        /// a claim value of "abc" yields null. Because a null Guid? never equals a Guid, callers
        /// that compare the result with a route id treat such a caller as a mismatch.
        /// </summary>
        private Guid? GetCurrentDoctorId()
        {
            var claim = User.FindFirst(ClaimTypes.NameIdentifier);
            if (claim != null && Guid.TryParse(claim.Value, out Guid userId))
            {
                return userId;
            }
            return null;
        }

        /// <summary>
        /// Gets all shipping addresses for a specific doctor by userId.
        /// </summary>
        [HttpGet("addresses/{userId}")]
        [ProducesResponseType(typeof(ApiResponse<List<ShippingAddressDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 403)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<List<ShippingAddressDto>>>> GetDoctorShippingAddresses([FromRoute] Guid userId)
        {
            try
            {
                // The ownership check runs first, so a request for another doctor's id, or one
                // with no parsable claim, is refused with 403 before any data is read.
                if (GetCurrentDoctorId() != userId)
                {
                    return StatusCode(403, ApiResponse<List<ShippingAddressDto>>.ErrorResponse("Access denied", new List<string> { "Doctors can only see their own shipping addresses" }));
                }
                var (success, message, result) = await _profileService.GetShippingAddressesAsync(userId);
                if (!success)
                {
                    // Unlike the add, update and delete actions, a failed lookup here is reported
                    // as 500, carrying the service's message.
                    return StatusCode(500, ApiResponse<List<ShippingAddressDto>>.ErrorResponse(message));
                }
                // The null-forgiving operator relies on the service supplying a list whenever it
                // reports success.
                return Ok(ApiResponse<List<ShippingAddressDto>>.SuccessResponse(result!, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetDoctorShippingAddresses", Request.Path, userId);
                return StatusCode(500, ApiResponse<List<ShippingAddressDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Adds a new shipping address for a doctor by userId.
        /// </summary>
        [HttpPost("addresses/{userId}")]
        [ProducesResponseType(typeof(ApiResponse<ShippingAddressDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<ShippingAddressDto>), 400)]
        [ProducesResponseType(typeof(ApiResponse<ShippingAddressDto>), 401)]
        [ProducesResponseType(typeof(ApiResponse<ShippingAddressDto>), 403)]
        [ProducesResponseType(typeof(ApiResponse<ShippingAddressDto>), 500)]
        public async Task<ActionResult<ApiResponse<ShippingAddressDto>>> AddDoctorShippingAddress([FromRoute] Guid userId, [FromBody] AddShippingAddressDto dto)
        {
            try
            {
                // Ownership is checked before model validation, so a mismatched caller gets 403
                // even when the body is also invalid.
                if (GetCurrentDoctorId() != userId)
                {
                    return StatusCode(403, ApiResponse<ShippingAddressDto>.ErrorResponse("Access denied", new List<string> { "Doctors can only change their own shipping addresses" }));
                }
                if (!ModelState.IsValid)
                {
                    // Flattens the errors of every bound field into one list of messages; the
                    // field names are not kept.
                    var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                    return BadRequest(ApiResponse<ShippingAddressDto>.ErrorResponse("Validation failed", errors));
                }
                var (success, message, address) = await _profileService.AddShippingAddressAsync(userId, dto);
                if (!success)
                {
                    return BadRequest(ApiResponse<ShippingAddressDto>.ErrorResponse(message));
                }
                return Ok(ApiResponse<ShippingAddressDto>.SuccessResponse(address!, message));
            }
            catch (Exception ex)
            {
                // The route userId is attached to the log entry so the failure can be traced to
                // the account that made the request.
                await _errorLogger.LogErrorAsync(ex, "AddDoctorShippingAddress", Request.Path, userId);
                return StatusCode(500, ApiResponse<ShippingAddressDto>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Updates an existing shipping address for a doctor by userId.
        /// </summary>
        [HttpPost("addresses/update/{userId}")]
        [ProducesResponseType(typeof(ApiResponse<object>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 403)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<object>>> UpdateDoctorShippingAddress([FromRoute] Guid userId, [FromBody] UpdateShippingAddressDto dto)
        {
            try
            {
                if (GetCurrentDoctorId() != userId)
                {
                    return StatusCode(403, ApiResponse<object>.ErrorResponse("Access denied", new List<string> { "Doctors can only change their own shipping addresses" }));
                }
                if (!ModelState.IsValid)
                {
                    var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                    return BadRequest(ApiResponse<object>.ErrorResponse("Validation failed", errors));
                }
                var (success, message) = await _profileService.UpdateShippingAddressAsync(userId, dto);
                if (!success)
                {
                    return BadRequest(ApiResponse<object>.ErrorResponse(message));
                }
                // The service returns only a flag and a message, so the response echoes the
                // AddressId taken from the request body rather than data from the service.
                return Ok(ApiResponse<object>.SuccessResponse(new { addressId = dto.AddressId }, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "UpdateDoctorShippingAddress", Request.Path, userId);
                return StatusCode(500, ApiResponse<object>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Deletes one of the signed-in doctor's shipping addresses by addressId.
        /// </summary>
        [HttpGet("addresses/delete/{addressId}")]
        [ProducesResponseType(typeof(ApiResponse<object>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<object>>> DeleteDoctorShippingAddress(Guid addressId)
        {
            try
            {
                // There is no route userId to compare here, so this action has no 403 path. The id
                // from the caller's claim, which may be null, is passed to the service together
                // with the addressId.
                var (success, message) = await _profileService.DeleteShippingAddressAsync(GetCurrentDoctorId(), addressId);
                if (!success)
                {
                    return BadRequest(ApiResponse<object>.ErrorResponse(message));
                }
                // The deleted address id is echoed from the route value, since the service returns
                // no entity.
                return Ok(ApiResponse<object>.SuccessResponse(new { addressId = addressId }, message));
            }
            catch (Exception ex)
            {
                // The helper is called again for logging, so the entry carries the same
                // claim-derived id, or null when the claim is missing or invalid.
                await _errorLogger.LogErrorAsync(ex, "DeleteDoctorShippingAddress", Request.Path, GetCurrentDoctorId());
                return StatusCode(500, ApiResponse<object>.ErrorResponse("An unexpected error occurred"));
            }
        }
    }
}
