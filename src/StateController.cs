/*
 * Exposes a GET endpoint at api/State that returns all states from the state service inside an
 * ApiResponse envelope. The service hands back a success flag, a message and the list as a tuple.
 * A reported failure becomes a 500 carrying the service's message. A thrown exception is logged
 * with the request path and answered with a generic 500.
 */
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
    public class StateController : ControllerBase
    {
        private readonly IStateService _stateService;
        private readonly IErrorLogger _errorLogger;

        public StateController(IStateService stateService, IErrorLogger errorLogger)
        {
            _stateService = stateService;
            _errorLogger = errorLogger;
        }

        [HttpGet]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<StateResponseDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<StateResponseDto>>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<StateResponseDto>>>> GetAllStates()
        {
            try
            {
                var (success, message, states) = await _stateService.GetAllStatesAsync();

                if (!success)
                {
                    // A service-reported failure is answered with 500, not a client error code.
                    return StatusCode(500, ApiResponse<IEnumerable<StateResponseDto>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<IEnumerable<StateResponseDto>>.SuccessResponse(states, message));
            }
            catch (Exception ex)
            {
                // Exception details reach only the error logger, tagged with the action name and
                // path; the client receives just the fixed text below.
                await _errorLogger.LogErrorAsync(ex, "GetAllStates", Request.Path);
                return StatusCode(500, ApiResponse<IEnumerable<StateResponseDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }
    }
}
