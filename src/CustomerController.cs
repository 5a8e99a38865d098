/*
 * Exposes the customer HTTP API under api/Customer. Each action that takes a body checks model
 * state, hands the work to ICustomerService, and maps the service's (success, message, data) tuple
 * onto an ApiResponse returned as 200, 400, 401, 404 or 500. Caller identity comes only from JWT
 * claims, read through two private helpers that supply the creator, approver, rejector and
 * sales-executive IDs. The two single-customer reads add Base64 copies of nine stored documents
 * through IFileService. A successful approval also exports the approved user as a pipe-delimited
 * CSV file pushed over FTP, and every action catches its own exceptions, logs them and answers 500
 * with a fixed message.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using DorveLia_DataAccess.ErrorLogging;
using DorveLia_DataAccess.Repositories;
using DorveLia_Models.Common;
using DorveLia_Models.DTOs;
using VelvoRix.Filters;
using DorveLia_Services.Interfaces;
using System.Security.Claims;

namespace VelvoRix.Controllers
{
    /// <summary>
    /// The API key filter and JWT authorization sit on the class, so both apply to every action
    /// here; no action in this controller opts out with AllowAnonymous.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [ApiKeyAuth] // API Key validation filter
    [Authorize] // JWT validation
    public class CustomerController : ControllerBase
    {
        /// <summary>
        /// Holds the business rules. The controller only checks input shape and translates the
        /// service's tuple results into HTTP status codes.
        /// </summary>
        private readonly ICustomerService _customerService;
        /// <summary>
        /// Receives every caught exception together with an action name. Most actions also pass the
        /// request path, and several later actions add the caller's user ID when the token yields
        /// one.
        /// </summary>
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Used only by UploadCustomerToFtpAsync, which sends the approved customer's CSV into the
        /// /Customer folder.
        /// </summary>
        private readonly IFtpService _ftpService;
        /// <summary>
        /// Used only after a successful approval, to load the full user entity whose fields feed
        /// the CSV export.
        /// </summary>
        private readonly ICustomerRepository _customerRepository;
        /// <summary>
        /// Turns a stored document reference into Base64 text for the two single-customer reads.
        /// </summary>
        private readonly IFileService _fileService;

        /// <summary>
        /// All five collaborators come from dependency injection. Beyond them, the controller keeps
        /// no state between requests.
        /// </summary>
        public CustomerController(ICustomerService customerService, IErrorLogger errorLogger, IFtpService ftpService, ICustomerRepository customerRepository, IFileService fileService)
        {
            _customerService = customerService;
            _errorLogger = errorLogger;
            _ftpService = ftpService;
            _customerRepository = customerRepository;
            _fileService = fileService;
        }

        /// <summary>
        /// Extracts user ID from JWT token
        /// </summary>
        private Guid? GetCurrentUserId()
        {
            // Reads from the principal that JWT authorization populated for this request; when the
            // claim is absent the lookup gives null.
            var claim = User.FindFirst(ClaimTypes.NameIdentifier);
            // A missing claim and a value that is not a GUID both yield null rather than an
            // exception. For example, the value abc gives null, while a well-formed GUID string
            // comes back as that Guid.
            return claim != null && Guid.TryParse(claim.Value, out var userId) ? userId : null;
        }

        /// <summary>
        /// Gets current user's full name from token
        /// </summary>
        private string? GetCurrentUserName()
        {
            // Gives null when the token has no Name claim; the approve and reject responses then
            // carry a null name field.
            return User.FindFirst(ClaimTypes.Name)?.Value;
        }

        // ==================== CUSTOMER CREATION ====================

        /// <summary>
        /// Create a new customer
        /// </summary>
        /// <response code="200">Customer created successfully</response>
        /// <response code="400">Validation error or duplicate customer</response>
        [HttpPost]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 400)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 500)]
        public async Task<ActionResult<ApiResponse<CustomerResponseDto>>> CreateCustomer([FromBody] CreateCustomerDto dto)
        {
            // Any exception from validation, the service call or response building is caught
            // below, logged, and turned into a 500 with a fixed message, so the exception text is
            // not returned to the client.
            try
            {
                if (!ModelState.IsValid)
                {
                    // Flattens the binding and data-annotation errors of every property into one
                    // list of messages. A body with two invalid fields yields two entries under
                    // the single Validation failed title.
                    var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse("Validation failed", errors));
                }

                // May be null when the token lacks a GUID identifier. The value is passed on
                // unchanged, and the service decides how to record the creator in that case.
                var createdBy = GetCurrentUserId();
                var (success, message, customer) = await _customerService.CreateCustomerAsync(dto, createdBy);

                // Every service failure, including a duplicate customer, maps to 400 here; this
                // action has no 404 branch, unlike the update actions.
                if (!success)
                {
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                }

                // The null-forgiving operator relies on the service returning a customer whenever
                // success is true.
                return Ok(ApiResponse<CustomerResponseDto>.SuccessResponse(customer!, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "CreateCustomer", Request.Path);
                // Only the generic text reaches the client; the exception details are kept in the
                // error log.
                return StatusCode(500, ApiResponse<CustomerResponseDto>.ErrorResponse("An unexpected error occurred"));
            }
        }

        // ==================== CUSTOMER UPDATE ====================

        /// <summary>
        /// Update customer information
        /// </summary>
        /// <response code="200">Customer updated successfully</response>
        /// <response code="400">Validation error</response>
        /// <response code="404">Customer not found</response>
        [HttpPost("updatecustomer")]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 400)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 404)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 500)]
        public async Task<ActionResult<ApiResponse<CustomerResponseDto>>> UpdateCustomer([FromBody] UpdateCustomerDto dto)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                    // The 400 body carries the generic title plus the individual messages in its
                    // errors list.
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse("Validation failed", errors));
                }

                // No caller identity is passed, so the update depends only on the identifiers
                // inside the body.
                var (success, message, customer) = await _customerService.UpdateCustomerAsync(dto);

                if (!success)
                {
                    // The choice between 404 and 400 rests on the wording of the service message.
                    // Contains is an ordinal, case-sensitive check, so "Customer not found" gives
                    // 404, while "Customer Not Found" or any other failure text gives 400.
                    // Rewording messages in the service therefore changes the status code here.
                    if (message.Contains("not found"))
                    {
                        return NotFound(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                    }
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                }

                return Ok(ApiResponse<CustomerResponseDto>.SuccessResponse(customer!, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "UpdateCustomer", Request.Path);
                return StatusCode(500, ApiResponse<CustomerResponseDto>.ErrorResponse("An unexpected error occurred"));
            }
        }

        // ==================== CUSTOMER DOCUMENTS UPDATE ====================

        /// <summary>
        /// Update/Upload customer documents
        /// Supports partial updates - only provided documents are updated
        /// </summary>
        /// <response code="200">Documents updated successfully</response>
        /// <response code="400">Validation error</response>
        /// <response code="404">Customer not found</response>
        [HttpPut("documents")]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 400)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 404)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 500)]
        [DisableRequestSizeLimit] // Disable default request size limit
        public async Task<ActionResult<ApiResponse<CustomerResponseDto>>> UpdateCustomerDocuments([FromBody] UpdateCustomerDocumentsDto dto)
        {
            try
            {
                // Model state covers both JSON deserialization of the document payload and any
                // annotations on the DTO.
                if (!ModelState.IsValid)
                {
                    var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse("Validation failed", errors));
                }

                // Uses the same service method as the POST documents action, so PUT and POST on
                // documents behave identically apart from the HTTP verb and the logged action
                // name.
                var (success, message, customer) = await _customerService.UpdateCustomerDocumentsAsync(dto);

                if (!success)
                {
                    // Same message-text rule as UpdateCustomer: only failure messages containing
                    // the exact lowercase phrase not found become 404.
                    if (message.Contains("not found"))
                    {
                        return NotFound(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                    }
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                }

                return Ok(ApiResponse<CustomerResponseDto>.SuccessResponse(customer!, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "UpdateCustomerDocuments", Request.Path);
                return StatusCode(500, ApiResponse<CustomerResponseDto>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Upload/Update customer documents by POST
        /// Supports partial updates - only provided documents are updated
        /// </summary>
        /// <response code="200">Documents updated successfully</response>
        /// <response code="400">Validation error</response>
        /// <response code="404">Customer not found</response>
        [HttpPost("documents")]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 400)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 404)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 500)]
        [DisableRequestSizeLimit] // Disable default request size limit
        public async Task<ActionResult<ApiResponse<CustomerResponseDto>>> UploadCustomerDocuments([FromBody] UpdateCustomerDocumentsDto dto)
        {
            try
            {
                if (!ModelState.IsValid)
                {
                    var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse("Validation failed", errors));
                }

                // Same call and status mapping as UpdateCustomerDocuments, reachable with POST for
                // clients that cannot send PUT.
                var (success, message, customer) = await _customerService.UpdateCustomerDocumentsAsync(dto);

                if (!success)
                {
                    if (message.Contains("not found"))
                    {
                        return NotFound(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                    }
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                }

                return Ok(ApiResponse<CustomerResponseDto>.SuccessResponse(customer!, message));
            }
            catch (Exception ex)
            {
                // The logged action name is what tells failures of this POST route apart from the
                // PUT route in the error log.
                await _errorLogger.LogErrorAsync(ex, "UploadCustomerDocuments", Request.Path);
                return StatusCode(500, ApiResponse<CustomerResponseDto>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Upload/Update customer documents using form-data
        /// Supports partial updates - only provided documents are updated
        /// </summary>
        /// <response code="200">Documents updated successfully</response>
        /// <response code="400">Validation error</response>
        /// <response code="404">Customer not found</response>
        [HttpPost("documents/form")]
        [Consumes("multipart/form-data")]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 400)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 404)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 500)]
        [DisableRequestSizeLimit] // Disable default request size limit
        public async Task<ActionResult<ApiResponse<CustomerResponseDto>>> UploadCustomerDocumentsForm([FromForm] UpdateCustomerDocumentsFormDto dto)
        {
            try
            {
                // Here model state also reflects form binding of the multipart fields and files
                // into the form DTO.
                if (!ModelState.IsValid)
                {
                    var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse("Validation failed", errors));
                }

                // Multipart input goes to a separate service method because the form-bound DTO is
                // a different type from the JSON document DTO.
                var (success, message, customer) = await _customerService.UpdateCustomerDocumentsFormAsync(dto);

                if (!success)
                {
                    if (message.Contains("not found"))
                    {
                        return NotFound(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                    }
                    return BadRequest(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                }

                return Ok(ApiResponse<CustomerResponseDto>.SuccessResponse(customer!, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "UploadCustomerDocumentsForm", Request.Path);
                return StatusCode(500, ApiResponse<CustomerResponseDto>.ErrorResponse("An unexpected error occurred"));
            }
        }

        // ==================== CUSTOMER DELETION ====================

        /// <summary>
        /// Delete customer
        /// </summary>
        /// <response code="200">Customer deleted successfully</response>
        /// <response code="404">Customer not found</response>
        [HttpDelete("{userId}")]
        [ProducesResponseType(typeof(ApiResponse<object>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 404)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<object>>> DeleteCustomer(Guid userId)
        {
            try
            {
                // The service reports only success and a message; no entity comes back from a
                // delete.
                var (success, message) = await _customerService.DeleteCustomerAsync(userId);

                // Every failure is reported as 404, whatever reason the message gives.
                if (!success)
                {
                    return NotFound(ApiResponse<object>.ErrorResponse(message));
                }

                // Echoes the route GUID inside an anonymous object, so the data field serializes
                // as an object holding userId.
                return Ok(ApiResponse<object>.SuccessResponse(new { userId }, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "DeleteCustomer", Request.Path);
                return StatusCode(500, ApiResponse<object>.ErrorResponse("An unexpected error occurred"));
            }
        }

        // ==================== CUSTOMER QUERY ====================

        /// <summary>
        /// Get customer by user ID
        /// </summary>
        /// <response code="200">Customer retrieved successfully</response>
        /// <response code="404">Customer not found</response>
        [HttpGet("{userId}")]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 404)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 500)]
        public async Task<ActionResult<ApiResponse<CustomerResponseDto>>> GetCustomerById(Guid userId)
        {
            try
            {
                // The returned DTO holds stored file references in its document properties. Its
                // Base64 properties are filled below before the response is sent.
                var (success, message, customer) = await _customerService.GetCustomerByIdAsync(userId);

                if (!success)
                {
                    return NotFound(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                }

                // Each of the nine references is coalesced to an empty string first, so
                // GetFileBase64 never receives null; what it returns for an empty reference is up
                // to IFileService. The calls run one after another and synchronously, so the
                // response waits until all nine have been processed.
                customer!.DoctorRegistrationCertificateBase64 = _fileService.GetFileBase64(customer.DoctorRegistrationCertificate ?? string.Empty);
                customer.DrugLicenseFileBase64 = _fileService.GetFileBase64(customer.DrugLicenseFile ?? string.Empty);
                customer.GstCertificateFileBase64 = _fileService.GetFileBase64(customer.GstCertificateFile ?? string.Empty);
                customer.SignedAgreementFileBase64 = _fileService.GetFileBase64(customer.SignedAgreementFile ?? string.Empty);
                customer.CancelledChequeFileBase64 = _fileService.GetFileBase64(customer.CancelledChequeFile ?? string.Empty);
                customer.RegistrationApplicationFileBase64 = _fileService.GetFileBase64(customer.RegistrationApplicationFile ?? string.Empty);
                customer.AddressProofFileBase64 = _fileService.GetFileBase64(customer.AddressProofFile ?? string.Empty);
                customer.DoctorDeclarationFileBase64 = _fileService.GetFileBase64(customer.DoctorDeclarationFile ?? string.Empty);
                customer.HospitalRegistrationCertificateBase64 = _fileService.GetFileBase64(customer.HospitalRegistrationCertificate ?? string.Empty);

                return Ok(ApiResponse<CustomerResponseDto>.SuccessResponse(customer, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetCustomerById", Request.Path);
                return StatusCode(500, ApiResponse<CustomerResponseDto>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Get all customers
        /// </summary>
        /// <response code="200">Customers retrieved successfully</response>
        [HttpGet]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerListDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerListDto>>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<CustomerListDto>>>> GetAllCustomers()
        {
            try
            {
                // Takes no input and returns list DTOs with statistics straight from the service,
                // without document enrichment.
                var (success, message, customers) = await _customerService.GetCustomerListWithStatsAsync();

                if (!success)
                {
                    // A failure on a list read is reported as 500, not 404, in this and the other
                    // list actions.
                    return StatusCode(500, ApiResponse<IEnumerable<CustomerListDto>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<IEnumerable<CustomerListDto>>.SuccessResponse(customers!, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetAllCustomers", Request.Path);
                return StatusCode(500, ApiResponse<IEnumerable<CustomerListDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Get customer details with full documents and additional information by user ID
        /// </summary>
        /// <response code="200">Customer details retrieved successfully</response>
        /// <response code="404">Customer not found</response>
        [HttpGet("{userId}/details")]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 404)]
        [ProducesResponseType(typeof(ApiResponse<CustomerResponseDto>), 500)]
        public async Task<ActionResult<ApiResponse<CustomerResponseDto>>> GetCustomerDetails(Guid userId)
        {
            try
            {
                // Performs exactly the same lookup and Base64 enrichment as GetCustomerById, so
                // both routes return the same shape and content for a given ID.
                var (success, message, customer) = await _customerService.GetCustomerByIdAsync(userId);

                if (!success)
                {
                    return NotFound(ApiResponse<CustomerResponseDto>.ErrorResponse(message));
                }

                // Convert file paths to Base64 for response
                customer!.DoctorRegistrationCertificateBase64 = _fileService.GetFileBase64(customer.DoctorRegistrationCertificate ?? string.Empty);
                customer.DrugLicenseFileBase64 = _fileService.GetFileBase64(customer.DrugLicenseFile ?? string.Empty);
                customer.GstCertificateFileBase64 = _fileService.GetFileBase64(customer.GstCertificateFile ?? string.Empty);
                customer.SignedAgreementFileBase64 = _fileService.GetFileBase64(customer.SignedAgreementFile ?? string.Empty);
                customer.CancelledChequeFileBase64 = _fileService.GetFileBase64(customer.CancelledChequeFile ?? string.Empty);
                customer.RegistrationApplicationFileBase64 = _fileService.GetFileBase64(customer.RegistrationApplicationFile ?? string.Empty);
                customer.AddressProofFileBase64 = _fileService.GetFileBase64(customer.AddressProofFile ?? string.Empty);
                customer.DoctorDeclarationFileBase64 = _fileService.GetFileBase64(customer.DoctorDeclarationFile ?? string.Empty);
                customer.HospitalRegistrationCertificateBase64 = _fileService.GetFileBase64(customer.HospitalRegistrationCertificate ?? string.Empty);

                return Ok(ApiResponse<CustomerResponseDto>.SuccessResponse(customer, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetCustomerDetails", Request.Path);
                return StatusCode(500, ApiResponse<CustomerResponseDto>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Get customers by user role
        /// </summary>
        /// <response code="200">Customers retrieved successfully</response>
        [HttpGet("role/{userRole}")]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerListDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerListDto>>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<CustomerListDto>>>> GetCustomersByRole(string userRole)
        {
            try
            {
                // The caller's ID goes to the service along with the requested role, so any
                // narrowing of the list by caller happens in the service. The route value userRole
                // is forwarded as given, without checks here.
                var currentUserId = GetCurrentUserId();
                var currentUserRole = User.FindFirst(ClaimTypes.Role)?.Value;

                var (success, message, customers) = await _customerService.GetCustomerListByRoleWithStatsAsync(userRole, currentUserId);

                if (!success)
                {
                    return StatusCode(500, ApiResponse<IEnumerable<CustomerListDto>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<IEnumerable<CustomerListDto>>.SuccessResponse(customers!, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetCustomersByRole", Request.Path);
                return StatusCode(500, ApiResponse<IEnumerable<CustomerListDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Get customers by type (Doctor, Pharmacy, etc.)
        /// </summary>
        /// <response code="200">Customers retrieved successfully</response>
        [HttpGet("type/{customerType}")]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerListDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerListDto>>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<CustomerListDto>>>> GetCustomersByType(string customerType)
        {
            try
            {
                // customerType is forwarded unvalidated; an unknown type is for the service to
                // answer, and only a service failure becomes 500.
                var (success, message, customers) = await _customerService.GetCustomerListByTypeWithStatsAsync(customerType);

                if (!success)
                {
                    return StatusCode(500, ApiResponse<IEnumerable<CustomerListDto>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<IEnumerable<CustomerListDto>>.SuccessResponse(customers!, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetCustomersByType", Request.Path);
                return StatusCode(500, ApiResponse<IEnumerable<CustomerListDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Get pending customer approvals
        /// Sales Executives see only their assigned pending approvals
        /// </summary>
        /// <response code="200">Pending approvals retrieved successfully</response>
        [HttpGet("pending-approvals")]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerListDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerListDto>>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<CustomerListDto>>>> GetPendingApprovals()
        {
            try
            {
                // Both identity values come straight from the token, and the role claim decides
                // below whether the list is filtered by this ID.
                var currentUserId = GetCurrentUserId();
                var currentUserRole = User.FindFirst(ClaimTypes.Role)?.Value;

                // Only Sales Executives are restricted to see only their assigned approvals
                // Managers, Auditors, and other roles can see all pending approvals
                var filterUserId = UserRoles.IsSalesExecutiveAllowedRoles(currentUserRole) ? currentUserId : null;

                // A null filter asks the service for every pending approval, while a GUID asks
                // only for those tied to that user. For example, a caller whose role passes
                // IsSalesExecutiveAllowedRoles sends their own ID, and a caller whose role fails
                // that check sends null.
                var (success, message, customers) = await _customerService.GetPendingApprovalsAsync(filterUserId);

                if (!success)
                {
                    return StatusCode(500, ApiResponse<IEnumerable<CustomerListDto>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<IEnumerable<CustomerListDto>>.SuccessResponse(customers!, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetPendingApprovals", Request.Path);
                return StatusCode(500, ApiResponse<IEnumerable<CustomerListDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Approve customer
        /// </summary>
        /// <response code="200">Customer approved successfully</response>
        /// <response code="401">Unauthorized</response>
        [HttpPost("approve")]
        [ProducesResponseType(typeof(ApiResponse<object>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<object>>> ApproveCustomer([FromBody] ApproveCustomerDto dto)
        {
            try
            {
                // The approver's identity is checked before the body is validated, so a token
                // without a GUID identifier gets 401 even when the body is also invalid.
                var approverId = GetCurrentUserId();
                if (!approverId.HasValue)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResponse("Approver ID not found in token"));
                }

                if (!ModelState.IsValid)
                {
                    var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                    return BadRequest(ApiResponse<object>.ErrorResponse("Validation failed", errors));
                }

                // Reading approverId.Value cannot throw here, because the HasValue check above has
                // already returned early otherwise.
                var (success, message) = await _customerService.ApproveCustomerAsync(dto, approverId.Value);

                // A service failure stops with 400 before any export is attempted, so an
                // unsuccessful approval never reaches FTP.
                if (!success)
                {
                    return BadRequest(ApiResponse<object>.ErrorResponse(message));
                }

                // Call FTP upload when customer is approved
                try
                {
                    // The full entity is reloaded from the repository because the service returns
                    // only a flag and a message, and the CSV needs many user fields. When no user
                    // is found, the export is skipped silently.
                    var user = await _customerRepository.GetByIdAsync(dto.UserId);
                    if (user != null)
                    {
                        // UploadCustomerToFtpAsync catches and logs its own exceptions, including
                        // a rejected upload. The surrounding catch therefore mainly sees errors
                        // from the repository read, and either way the approval still answers 200.
                        await UploadCustomerToFtpAsync(user);
                    }
                }
                catch (Exception ftpEx)
                {
                    // Log FTP error but don't fail the approval
                    await _errorLogger.LogErrorAsync(ftpEx, "UploadCustomerToFtp - Auto Upload", Request.Path, approverId.Value);
                }

                // The response is built from the request and the token, not from the stored
                // record. Status and IsApproved are fixed values, and ApprovedByName may be null.
                return Ok(ApiResponse<object>.SuccessResponse(new 
                { 
                    UserId = dto.UserId, 
                    Status = "Approved", 
                    IsApproved = true,
                    ApprovedBy = approverId.Value, 
                    ApprovedByName = GetCurrentUserName() 
                }, message));
            }
            catch (Exception ex)
            {
                // GetCurrentUserId is called again because approverId is scoped to the try block;
                // it may be null if the failure happened before the identity check passed.
                await _errorLogger.LogErrorAsync(ex, "ApproveCustomer", Request.Path, GetCurrentUserId());
                return StatusCode(500, ApiResponse<object>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Reject customer
        /// </summary>
        /// <response code="200">Customer rejected successfully</response>
        /// <response code="401">Unauthorized</response>
        [HttpPost("reject")]
        [ProducesResponseType(typeof(ApiResponse<object>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<object>>> RejectCustomer([FromBody] RejectCustomerDto dto)
        {
            try
            {
                // As in approval, identity is checked before model validation, so a missing or
                // non-GUID identifier yields 401 first.
                var rejectorId = GetCurrentUserId();
                if (!rejectorId.HasValue)
                {
                    return Unauthorized(ApiResponse<object>.ErrorResponse("Rejector ID not found in token"));
                }

                if (!ModelState.IsValid)
                {
                    var errors = ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList();
                    return BadRequest(ApiResponse<object>.ErrorResponse("Validation failed", errors));
                }

                // Rejection has no export step; a successful service call leads straight to the
                // response.
                var (success, message) = await _customerService.RejectCustomerAsync(dto, rejectorId.Value);

                if (!success)
                {
                    return BadRequest(ApiResponse<object>.ErrorResponse(message));
                }

                // Like the approval response, this echoes the request's UserId with fixed status
                // values plus the rejector's ID and name from the token.
                return Ok(ApiResponse<object>.SuccessResponse(new 
                { 
                    UserId = dto.UserId, 
                    Status = "Rejected", 
                    IsApproved = false,
                    RejectedBy = rejectorId.Value,
                    RejectedByName = GetCurrentUserName()
                }, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "RejectCustomer", Request.Path, GetCurrentUserId());
                return StatusCode(500, ApiResponse<object>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Check if mobile number exists in the system
        /// </summary>
        /// <response code="200">Mobile number check result</response>
        /// <response code="400">Missing mobile number parameter</response>
        [HttpGet("check-mobile/{mobileNumber}")]
        [ProducesResponseType(typeof(ApiResponse<object>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<object>>> CheckMobileNumber(string mobileNumber)
        {
            try
            {
                // Blank or whitespace-only values, such as three spaces, get 400 before any
                // service call.
                if (string.IsNullOrWhiteSpace(mobileNumber))
                {
                    return BadRequest(ApiResponse<object>.ErrorResponse("Invalid request", new List<string> { "Mobile number is required" }));
                }

                // The service separates a check that could not run (success false, which becomes
                // 500) from a completed check that found nothing (exists false).
                var (success, message, exists) = await _customerService.CheckMobileNumberExistsAsync(mobileNumber);

                if (!success)
                {
                    return StatusCode(500, ApiResponse<object>.ErrorResponse(message));
                }

                // Available is always the inverse of Exists, so a client may read either flag. For
                // a number already registered, the data reads Exists true and Available false.
                return Ok(ApiResponse<object>.SuccessResponse(new 
                { 
                    MobileNumber = mobileNumber,
                    Exists = exists,
                    Available = !exists
                }, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "CheckMobileNumber", Request.Path, GetCurrentUserId());
                return StatusCode(500, ApiResponse<object>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Get all doctors assigned to the authenticated sales executive
        /// </summary>
        /// <response code="200">Doctors retrieved successfully</response>
        /// <response code="401">Unauthorized</response>
        [HttpGet("my-doctors")]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerResponseDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerResponseDto>>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<CustomerResponseDto>>>> GetMyDoctors()
        {
            try
            {
                // The sales executive comes from the token, so this route always lists the
                // caller's own doctors; GetDoctorsBySalesExecutive below takes the ID from the
                // route instead.
                var currentUserId = GetCurrentUserId();
                if (!currentUserId.HasValue)
                {
                    // The 401 body is an ApiResponse<object>. ActionResult<T> accepts it because
                    // Unauthorized returns an ActionResult, and it matches the declared 401
                    // response type.
                    return Unauthorized(ApiResponse<object>.ErrorResponse("User ID not found in token"));
                }

                var (success, message, doctors) = await _customerService.GetDoctorsBySalesExecutiveAsync(currentUserId.Value);

                if (!success)
                {
                    return StatusCode(500, ApiResponse<IEnumerable<CustomerResponseDto>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<IEnumerable<CustomerResponseDto>>.SuccessResponse(doctors, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetMyDoctors", Request.Path, GetCurrentUserId());
                return StatusCode(500, ApiResponse<IEnumerable<CustomerResponseDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Get doctors by sales executive ID
        /// </summary>
        /// <response code="200">Doctors retrieved successfully</response>
        [HttpGet("by-sales-executive/{salesExecutiveId}")]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerResponseDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<CustomerResponseDto>>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<CustomerResponseDto>>>> GetDoctorsBySalesExecutive(Guid salesExecutiveId)
        {
            try
            {
                // The route ID is used as given, with no link to the caller's own identity, unlike
                // GetMyDoctors.
                var (success, message, doctors) = await _customerService.GetDoctorsBySalesExecutiveAsync(salesExecutiveId);

                if (!success)
                {
                    return StatusCode(500, ApiResponse<IEnumerable<CustomerResponseDto>>.ErrorResponse(message));
                }

                return Ok(ApiResponse<IEnumerable<CustomerResponseDto>>.SuccessResponse(doctors, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetDoctorsBySalesExecutive", Request.Path, GetCurrentUserId());
                return StatusCode(500, ApiResponse<IEnumerable<CustomerResponseDto>>.ErrorResponse("An unexpected error occurred"));
            }
        }

        /// <summary>
        /// Upload customer to FTP server in CSV format
        /// </summary>
        private async Task UploadCustomerToFtpAsync(DorveLia_Models.Entities.User user)
        {
            // Export failures are caught at the end of this method and only logged, so the
            // approving caller is never told that the upload failed.
            try
            {
                // Create header
                var csvContent = new System.Text.StringBuilder();
                // The header declares 36 pipe-separated columns. The data row below must list its
                // values in the same order and count, so adding or moving a column means changing
                // both lines together.
                csvContent.AppendLine("_id|Dr_Name|CITY|POSTAL_CODE|DISTRICT|STATE|STATE_CODE|SAP_CODE|DOCTOR_REGISTRATION|DOCTOR_NUMBER|SUPPLYING_PLANT|MOBILE_NO|EMAIL|CREATED_AT|UPDATED_AT|DIVISION_CODE|DOCTOR_EMAIL|CUSTOMER_TYPE|COMPANY_NAME|CIN_NUMBER|SHIPPING_STREET|SHIPPING_CITY|SHIPPING_STATE|SHIPPING_STATE_CODE|SHIPPING_PINCODE|DRUG_LICENSE_NUMBER|GST_NUMBER|PAN_NUMBER|AADHAAR_NUMBER|HOSPITAL_REGISTRATION_NUMBER|HAS_COMPOSITION_SCHEME|LICENSE_VALID_DATE|ASSOCIATE_DOCTOR_NAME|CUSTOMER_CODE|EMP_CODE|DIVISION_CODE_VALUE");

                // The GUID in its default hyphenated form becomes both the first column and part
                // of the file name.
                var id = user.UserId.ToString();
                // Missing text fields become empty strings, so the row keeps all 36 positions even
                // when data is absent.
                var city = user.BillingCity ?? "";
                var pincode = user.BillingPincode ?? "";
                // The DISTRICT column is filled from the billing city, giving it the same value as
                // CITY.
                var district = user.BillingCity ?? "";
                var state = user.BillingState ?? "";
                var stateCode = user.BillingStateCode ?? "";
                var name = user.FullName ?? "";
                var registrationNumber = user.DoctorRegistrationNumber ?? "";
                // DOCTOR_NUMBER and MOBILE_NO both carry the mobile number, and EMAIL and
                // DOCTOR_EMAIL both carry the email.
                var phone = user.MobileNumber ?? "";
                // Not coalesced, but string interpolation writes a null as an empty string, so the
                // SUPPLYING_PLANT column still stays in place.
                var supplyingPlant = user.CfaCode;
                var mobileNo = user.MobileNumber ?? "";
                var email = user.Email ?? "";
                // Uses the current culture for day and month names. zz gives the signed hours of
                // the offset, the 00 after it is written literally, and the India Standard Time
                // suffix is constant text. With an offset of +05:30 the zone part reads GMT+0500.
                var createdAt = user.CreatedAt.ToString("ddd MMM dd yyyy HH:mm:ss 'GMT'zz00 '(India Standard Time)'");
                // A record that was never updated reuses CreatedAt, so UPDATED_AT is never blank.
                var updatedAt = (user.UpdatedAt ?? user.CreatedAt).ToString("ddd MMM dd yyyy HH:mm:ss 'GMT'zz00 '(India Standard Time)'");
                var divisionCode = user.Division ?? "";
                var doctorEmail = user.Email ?? "";
                var customerType = user.CustomerType ?? "";
                var companyName = user.CompanyName ?? "";
                var cinNumber = user.CinNumber ?? "";
                var shippingStreet = user.ShippingStreet ?? "";
                var shippingCity = user.ShippingCity ?? "";
                var shippingState = user.ShippingState ?? "";
                var shippingStateCode = user.ShippingStateCode ?? "";
                var shippingPincode = user.ShippingPincode ?? "";
                var drugLicenseNumber = user.DrugLicenseNumber ?? "";
                var gstNumber = user.GstNumber ?? "";
                var panNumber = user.PanNumber ?? "";
                var aadhaarNumber = user.AadhaarNumber ?? "";
                var hospitalRegNumber = user.HospitalRegistrationNumber ?? "";
                // The boolean is written as the literal TRUE or FALSE.
                var hasScheme = user.HasCompositionScheme ? "TRUE" : "FALSE";
                // An unset date stays blank, and a set one uses the year-month-day form,
                // independent of the day-name layout used for the two timestamps.
                var licenseDate = user.LicenseValidDate?.ToString("yyyy-MM-dd") ?? "";
                var assocDoctor = user.AssociateDoctorName ?? "";
                var customerCode = user.CustomerCode ?? "";
                var empCode = user.EmpCode ?? "";
                var divCodeAlt = user.DivisionCode ?? "";
                // Declared last but written in the eighth position of the row, under SAP_CODE.
                var sapCode = user.SapCode ?? "";

                // Only the name, city, district, company, shipping street, shipping city and
                // associate doctor values pass through EscapeCsvField; every other value is
                // written as it stands.
                csvContent.AppendLine($"{id}|{EscapeCsvField(name)}|{EscapeCsvField(city)}|{pincode}|{EscapeCsvField(district)}|{state}|{stateCode}|{sapCode}|{registrationNumber}|{phone}|{supplyingPlant}|{mobileNo}|{email}|{createdAt}|{updatedAt}|{divisionCode}|{doctorEmail}|{customerType}|{EscapeCsvField(companyName)}|{cinNumber}|{EscapeCsvField(shippingStreet)}|{EscapeCsvField(shippingCity)}|{shippingState}|{shippingStateCode}|{shippingPincode}|{drugLicenseNumber}|{gstNumber}|{panNumber}|{aadhaarNumber}|{hospitalRegNumber}|{hasScheme}|{licenseDate}|{EscapeCsvField(assocDoctor)}|{customerCode}|{empCode}|{divCodeAlt}");

                // The whole text is encoded as UTF-8 without a byte order mark: the header plus
                // one data row, each ending in the newline AppendLine adds.
                var bytes = System.Text.Encoding.UTF8.GetBytes(csvContent.ToString());
                // Gives one file per customer, named Customer_ followed by the GUID and .csv, so
                // approving the same customer again produces the same file name.
                var filename = "Customer_" + id + ".csv";

                var uploadSuccess = await _ftpService.UploadFileAsync(bytes, filename, "/Customer");

                // A false result is turned into an exception so it reaches the same logging path
                // as errors thrown during the upload.
                if (!uploadSuccess)
                {
                    throw new Exception("Failed to upload customer " + id + " to FTP");
                }
            }
            catch (Exception ex)
            {
                // Called without request path or user ID, so the message text is what carries the
                // user ID for tracing.
                await _errorLogger.LogErrorAsync(ex, $"UploadCustomerToFtpAsync for user: {user.UserId}");
            }
        }

        /// <summary>
        /// Fits a value to the single-line, pipe-delimited format: pipes become hyphens, line feeds
        /// become spaces, carriage returns are dropped, and the result is trimmed. For example, A|B
        /// followed by a carriage return, a line feed, C and a trailing space becomes A-B C.
        /// </summary>
        private string EscapeCsvField(string? field)
        {
            // Null and empty both return an empty string, so callers can pass nullable fields
            // straight in.
            if (string.IsNullOrEmpty(field)) return "";
            return field.Replace("|", "-").Replace("\n", " ").Replace("\r", "").Trim();
        }
    }
}
