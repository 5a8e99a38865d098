/*
 * Exposes order endpoints for logged-in sales executives: listing approved doctors and products,
 * sending and verifying an order OTP for a doctor customer, placing an order for that customer
 * with an optional proof file, reading an order, and changing its item quantities. Most actions
 * read the caller's id and role from HttpContext.Items, answer 401 or 403 when these don't fit,
 * and pass the parsed id to a service. Each service returns a (success, message, data) tuple,
 * which the action turns into an ApiResponse with status 200, 400, 404 or 500. Every action
 * catches all exceptions, logs them through IErrorLogger and returns 500 with the exception
 * message. Quantity updates first look up the order for the same executive and only then call the
 * order service.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using DorveLia_DataAccess.ErrorLogging;
using DorveLia_Models.Common;
using DorveLia_Models.DTOs;
using DorveLia_Services.Interfaces;
using VelvoRix.Filters;

namespace VelvoRix.Controllers
{
    /// <summary>
    /// The [controller] token resolves to "SalesOrder", so every action lives under
    /// api/SalesOrder/...; routing ignores case, so the lowercase paths passed to the error logger
    /// name the same routes.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SalesOrderController : ControllerBase
    {
        /// <summary>
        /// Serves doctor lists, both OTP steps, placing orders and reading order details; most
        /// actions go through it.
        /// </summary>
        private readonly ISalesOrderService _salesOrderService;
        /// <summary>
        /// Used only by GetProducts.
        /// </summary>
        private readonly IProductService _productService;
        /// <summary>
        /// Used only by UpdateOrderQuantities, after the order lookup through the sales order
        /// service has succeeded.
        /// </summary>
        private readonly IOrderService _orderService;
        /// <summary>
        /// Called from every catch block with the action name and request path before the 500
        /// response is built.
        /// </summary>
        private readonly IErrorLogger _errorLogger;

        /// <summary>
        /// All four dependencies come from the DI container; the constructor only stores them.
        /// </summary>
        public SalesOrderController(
            ISalesOrderService salesOrderService,
            IProductService productService,
            IOrderService orderService,
            IErrorLogger errorLogger)
        {
            _salesOrderService = salesOrderService;
            _productService = productService;
            _orderService = orderService;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Get approved doctors for the logged-in sales executive
        /// </summary>
        /// <returns>List of approved doctors</returns>
        [HttpGet("approved-doctors")]
        [CombinedAuth]
        [ProducesResponseType(typeof(ApiResponse<List<ApprovedDoctorDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 403)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<List<ApprovedDoctorDto>>>> GetApprovedDoctors()
        {
            // Anything thrown after this point, including exceptions from the service call, ends
            // in the catch block and becomes a 500.
            try
            {
                // Get user ID from token
                var userIdClaim = HttpContext.Items["UserId"]?.ToString();
                // Both values come from HttpContext.Items, which earlier request handling must
                // have filled. A missing role stays null here and becomes "" at the role check, so
                // it is rejected there instead of throwing.
                var userRoleClaim = HttpContext.Items["UserRole"]?.ToString();

                // The id check runs before the role check, so a missing id gives 401 even when the
                // role would also fail. A null or empty item short-circuits before parsing, and a
                // non-Guid value such as "abc" fails TryParse; both give 401.
                if (string.IsNullOrEmpty(userIdClaim) || !Guid.TryParse(userIdClaim, out var salesExecutiveId))
                {
                    return Unauthorized(ApiResponse<object>.ErrorResponse(
                        "User authentication failed",
                        new List<string> { "Invalid user ID in token" }
                    ));
                }

                // Validate user role - only Sales Executives can access this
                if (!UserRoles.IsOtpAllowedRole(userRoleClaim ?? ""))
                {
                    // StatusCode(403, body) sends the ApiResponse envelope to the client; Forbid()
                    // would pass control to the authentication handler, which does not write this
                    // body.
                    return StatusCode(403, ApiResponse<object>.ErrorResponse(
                        "Access denied",
                        new List<string> { "Sales Executives role required" }
                    ));
                }

                // The executive id parsed from the request items is the only input, so the result
                // depends on who is calling.
                var (success, message, doctors) = await _salesOrderService.GetApprovedDoctorsAsync(salesExecutiveId);

                // A failure reported by the service becomes 400, with its message used both as the
                // summary and as the only error entry.
                if (!success)
                {
                    return BadRequest(ApiResponse<List<ApprovedDoctorDto>>.ErrorResponse(
                        message,
                        new List<string> { message }
                    ));
                }

                // The service message is passed on unchanged as the success message.
                return Ok(ApiResponse<List<ApprovedDoctorDto>>.SuccessResponse(doctors, message));
            }
            catch (Exception ex)
            {
                // The log call is awaited before the response is built, so a logger that throws
                // would let that exception leave the action.
                await _errorLogger.LogErrorAsync(ex, "GetApprovedDoctors", "/api/salesorder/approved-doctors");
                // ex.Message is placed in the errors list, so the client sees the raw exception
                // text.
                return StatusCode(500, ApiResponse<object>.ErrorResponse(
                    "An error occurred while retrieving approved doctors",
                    new List<string> { ex.Message }
                ));
            }
        }

        /// <summary>
        /// Get all products with inventory information
        /// </summary>
        /// <returns>List of products with inventory</returns>
        [HttpGet("products")]
        [CombinedAuth]
        [ProducesResponseType(typeof(ApiResponse<IEnumerable<ProductResponseDto>>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 403)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<IEnumerable<ProductResponseDto>>>> GetProducts()
        {
            // Uses the same id and role checks as GetApprovedDoctors, in the same order.
            try
            {
                // Get user ID from token
                var userIdClaim = HttpContext.Items["UserId"]?.ToString();
                var userRoleClaim = HttpContext.Items["UserRole"]?.ToString();

                if (string.IsNullOrEmpty(userIdClaim) || !Guid.TryParse(userIdClaim, out var salesExecutiveId))
                {
                    return Unauthorized(ApiResponse<object>.ErrorResponse(
                        "User authentication failed",
                        new List<string> { "Invalid user ID in token" }
                    ));
                }

                // Validate user role - only Sales Executives can access this
                if (!UserRoles.IsOtpAllowedRole(userRoleClaim ?? ""))
                {
                    return StatusCode(403, ApiResponse<object>.ErrorResponse(
                        "Access denied",
                        new List<string> { "Sales Executives role required" }
                    ));
                }

                // The executive id is forwarded along with the product request, so the inventory
                // data can depend on the caller.
                var (success, message, products) = await _productService.GetAllProductsWithInventoryAsync(salesExecutiveId);

                // Here a service failure maps to 500, while the other actions map a failed service
                // call to 400 or 404.
                if (!success)
                {
                    return StatusCode(500, ApiResponse<IEnumerable<ProductResponseDto>>.ErrorResponse(
                        message,
                        new List<string> { message }
                    ));
                }

                // On success the product sequence is wrapped unchanged with the service message.
                return Ok(ApiResponse<IEnumerable<ProductResponseDto>>.SuccessResponse(products, message));
            }
            catch (Exception ex)
            {
                // The action name and path passed to the logger identify this endpoint in the
                // error log.
                await _errorLogger.LogErrorAsync(ex, "GetProducts", "/api/salesorder/products");
                return StatusCode(500, ApiResponse<object>.ErrorResponse(
                    "An error occurred while retrieving products",
                    new List<string> { ex.Message }
                ));
            }
        }

        /// <summary>
        /// Send OTP to customer (Doctor) for order placement
        /// </summary>
        [HttpPost("send-otp")]
        [CombinedAuth]
        [ProducesResponseType(typeof(ApiResponse<SendOrderOtpResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 403)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<SendOrderOtpResponseDto>>> SendOrderOtp([FromBody] SendOrderOtpDto dto)
        {
            // Model validation and the role check both run before any service call.
            try
            {
                // Fails when binding or data annotations on SendOrderOtpDto report errors.
                if (!ModelState.IsValid)
                {
                    // Every error message from every model entry is collected into one flat list,
                    // so several bad fields are all reported in a single 400.
                    return BadRequest(ApiResponse<object>.ErrorResponse(
                        "Invalid request data",
                        ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList()
                    ));
                }

                // Validate user role - only Sales Executives can access this
                var userRoleClaim = HttpContext.Items["UserRole"]?.ToString();
                // Only the role is checked, through IsSalesExecutiveAllowedRoles rather than
                // IsOtpAllowedRole, and the caller's user id is never read.
                if (!UserRoles.IsSalesExecutiveAllowedRoles(userRoleClaim ?? ""))
                {
                    return StatusCode(403, ApiResponse<object>.ErrorResponse(
                        "Access denied",
                        new List<string> { "Sales Executives role required" }
                    ));
                }

                // Only dto.CustomerId goes to the service; the sales executive's identity is not
                // passed.
                var (success, message, response) = await _salesOrderService.SendOrderOtpAsync(dto.CustomerId);

                if (!success)
                {
                    return BadRequest(ApiResponse<SendOrderOtpResponseDto>.ErrorResponse(
                        message,
                        new List<string> { message }
                    ));
                }

                // The OTP response DTO from the service is returned as the data payload.
                return Ok(ApiResponse<SendOrderOtpResponseDto>.SuccessResponse(response, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "SendOrderOtp", "/api/salesorder/send-otp");
                return StatusCode(500, ApiResponse<object>.ErrorResponse(
                    "An error occurred while sending OTP",
                    new List<string> { ex.Message }
                ));
            }
        }

        /// <summary>
        /// Verify OTP for order placement
        /// </summary>
        /// <param name="dto">Contains CustomerId (doctor's ID) and OTP</param>
        /// <returns>Verification result on success</returns>
        [HttpPost("verify-otp")]
        [CombinedAuth]
        [ProducesResponseType(typeof(ApiResponse<VerifyOrderOtpResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 403)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<VerifyOrderOtpResponseDto>>> VerifyOrderOtp([FromBody] VerifyOrderOtpDto dto)
        {
            // Has the same structure as SendOrderOtp: model check, role check, then one service
            // call.
            try
            {
                // The errors list is built the same way as in SendOrderOtp, so a bad CustomerId
                // and a bad OTP are reported together.
                if (!ModelState.IsValid)
                {
                    return BadRequest(ApiResponse<object>.ErrorResponse(
                        "Invalid request data",
                        ModelState.Values.SelectMany(v => v.Errors).Select(e => e.ErrorMessage).ToList()
                    ));
                }

                // Validate user role - only Sales Executives can access this
                var userRoleClaim = HttpContext.Items["UserRole"]?.ToString();
                // Uses the same role test as SendOrderOtp, again without reading the user id.
                if (!UserRoles.IsSalesExecutiveAllowedRoles(userRoleClaim ?? ""))
                {
                    return StatusCode(403, ApiResponse<object>.ErrorResponse(
                        "Access denied",
                        new List<string> { "Sales Executives role required" }
                    ));
                }

                // Unlike SendOrderOtp, the whole DTO is forwarded, so the service gets both the
                // customer id and the OTP.
                var (success, message, response) = await _salesOrderService.VerifyOrderOtpAsync(dto);

                if (!success)
                {
                    return BadRequest(ApiResponse<VerifyOrderOtpResponseDto>.ErrorResponse(
                        message,
                        new List<string> { message }
                    ));
                }

                // A successful verification returns the response DTO with the service message.
                return Ok(ApiResponse<VerifyOrderOtpResponseDto>.SuccessResponse(response, message));
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "VerifyOrderOtp", "/api/salesorder/verify-otp");
                return StatusCode(500, ApiResponse<object>.ErrorResponse(
                    "An error occurred while verifying OTP",
                    new List<string> { ex.Message }
                ));
            }
        }

        /// <summary>
        /// Place order on behalf of customer (Doctor)
        /// </summary>
        [HttpPost("place-order")]
        [CombinedAuth]
        [Consumes("multipart/form-data")]
        [ProducesResponseType(typeof(ApiResponse<OrderResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 403)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        [RequestFormLimits(MultipartBodyLengthLimit = 10485760)] // 10MB limit for file upload
        public async Task<ActionResult<ApiResponse<OrderResponseDto>>> PlaceOrderOnBehalf(
            [FromForm] Guid customerId,
            [FromForm] string orderItems, // JSON string of SalesOrderItemDto[]
            [FromForm] Guid? shippingAddressId = null,
            [FromForm] string paymentMethod = "CashOnDelivery",
            [FromForm] string? notes = null,
            [FromForm] string? orderFulFillBy = null,
            IFormFile? proofFile = null)
        {
            // Cleans the form fields and validates them, then builds the DTO and opens the
            // optional file, and calls the service only at the end. Any earlier rejection returns
            // before a file stream is opened.
            try
            {
                // Get sales executive ID from token
                var salesExecutiveIdClaim = HttpContext.Items["UserId"]?.ToString();
                var userRoleClaim = HttpContext.Items["UserRole"]?.ToString();

                // The parsed id becomes the placing executive passed to PlaceOrderOnBehalfAsync;
                // customerId from the form names the doctor.
                if (string.IsNullOrEmpty(salesExecutiveIdClaim) || !Guid.TryParse(salesExecutiveIdClaim, out var salesExecutiveId))
                {
                    return Unauthorized(ApiResponse<object>.ErrorResponse(
                        "User authentication failed",
                        new List<string> { "Invalid user ID in token" }
                    ));
                }

                // Validate user role - only Sales Executives can access this
                if (!UserRoles.IsOtpAllowedRole(userRoleClaim ?? ""))
                {
                    return StatusCode(403, ApiResponse<object>.ErrorResponse(
                        "Access denied",
                        new List<string> { "Sales Executives role required" }
                    ));
                }

                // Whitespace-only input is rejected here, before any cleanup could reduce it to an
                // empty string.
                if (string.IsNullOrWhiteSpace(orderItems))
                {
                    return BadRequest(ApiResponse<object>.ErrorResponse(
                        "Invalid request",
                        new List<string> { "Order items are required" }
                    ));
                }

                // Debug: Log received orderItems
                Console.WriteLine($"DEBUG - Raw orderItems received: {orderItems}");
                // Console output goes to the process's standard output, apart from IErrorLogger.
                Console.WriteLine($"DEBUG - Length: {orderItems.Length}");
                // The length test keeps Substring(0, 100) from throwing on strings shorter than
                // 100 characters; the same guard repeats at each later debug print.
                Console.WriteLine($"DEBUG - First 100 chars: {(orderItems.Length > 100 ? orderItems.Substring(0, 100) : orderItems)}");
                
                // Trim and clean the orderItems string
                orderItems = orderItems.Trim().TrimStart('\uFEFF', '\u200B').TrimEnd();
                
                // Remove any URL encoding
                if (orderItems.Contains("%22") || orderItems.Contains("%7B") || orderItems.Contains("%7D"))
                {
                    // Decoding runs only when an encoded quote (%22) or brace (%7B, %7D) appears
                    // anywhere in the text.
                    Console.WriteLine("DEBUG - Detected URL encoding, decoding...");
                    // For example, %5B%7B%22quantity%22%3A7%7D%5D decodes to [{"quantity":7}].
                    // UrlDecode also turns each '+' into a space, and that applies to JSON text
                    // decoded here.
                    orderItems = System.Net.WebUtility.UrlDecode(orderItems);
                    Console.WriteLine($"DEBUG - After URL decode: {(orderItems.Length > 100 ? orderItems.Substring(0, 100) : orderItems)}");
                }
                
                // Remove any surrounding quotes
                if ((orderItems.StartsWith("'") && orderItems.EndsWith("'")) || 
                    (orderItems.StartsWith("\"") && orderItems.EndsWith("\"")))
                {
                    // Removes one matching pair of outer quotes, so "[{...}]" becomes [{...}];
                    // escape sequences inside are left as they are, and the result is trimmed
                    // again.
                    orderItems = orderItems.Substring(1, orderItems.Length - 2).Trim();
                    Console.WriteLine($"DEBUG - After quote removal: {(orderItems.Length > 100 ? orderItems.Substring(0, 100) : orderItems)}");
                }
                
                // Ensure valid JSON structure
                if (orderItems.StartsWith("{") && orderItems.EndsWith("}"))
                {
                    // Runs after decoding and quote removal, so an object that arrived quoted or
                    // URL-encoded is also wrapped.
                    Console.WriteLine("DEBUG - Converting single object to array");
                    // A single object {"productId":...} becomes the one-element array
                    // [{"productId":...}], which deserializes as a list of one item.
                    orderItems = $"[{orderItems}]";
                }
                
                // Prints the exact string that goes to the deserializer, after all cleanup steps.
                Console.WriteLine($"DEBUG - Final orderItems before parsing: {orderItems}");

                // Parse orderItems from JSON string
                List<SalesOrderItemDto> parsedOrderItems;
                // Only JsonException is handled here. Item validation returns its own 400
                // responses from inside this block, and any other exception reaches the outer
                // catch.
                try
                {
                    // With case-insensitive names, camelCase keys such as productId bind to
                    // ProductId. AllowTrailingCommas accepts input like [{"quantity":7,}].
                    var jsonOptions = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        AllowTrailingCommas = true
                    };
                    
                    // The JSON literal null deserializes to null, and the coalesce turns it into
                    // an empty list, so input "null" ends in the "at least one order item" 400
                    // below rather than an exception.
                    parsedOrderItems = System.Text.Json.JsonSerializer.Deserialize<List<SalesOrderItemDto>>(orderItems, jsonOptions) ?? new List<SalesOrderItemDto>();
                    
                    // Also catches an empty array [] sent by the client.
                    if (!parsedOrderItems.Any())
                    {
                        return BadRequest(ApiResponse<object>.ErrorResponse(
                            "Invalid request",
                            new List<string> { "At least one order item is required" }
                        ));
                    }

                    // Validate each order item
                    for (int i = 0; i < parsedOrderItems.Count; i++)
                    {
                        // The loop returns at the first invalid item, so only one problem is
                        // reported per request. The number shown is i + 1, so the third item is
                        // reported as "Item 3".
                        var item = parsedOrderItems[i];
                        
                        // Rejects an item whose product id equals Guid.Empty.
                        if (item.ProductId == Guid.Empty)
                        {
                            return BadRequest(ApiResponse<object>.ErrorResponse(
                                "Invalid order item",
                                new List<string> { $"Item {i + 1}: Product ID is required" }
                            ));
                        }

                        // A product name that is null, empty or only whitespace is rejected.
                        if (string.IsNullOrWhiteSpace(item.ProductName))
                        {
                            return BadRequest(ApiResponse<object>.ErrorResponse(
                                "Invalid order item",
                                new List<string> { $"Item {i + 1}: Product Name is required" }
                            ));
                        }

                        // A quantity of 0 or less is rejected, while a Price of 0 passes the next
                        // check.
                        if (item.Quantity <= 0)
                        {
                            return BadRequest(ApiResponse<object>.ErrorResponse(
                                "Invalid order item",
                                new List<string> { $"Item {i + 1}: Quantity must be greater than 0" }
                            ));
                        }

                        // Only negative prices are rejected; 0 is accepted.
                        if (item.Price < 0)
                        {
                            return BadRequest(ApiResponse<object>.ErrorResponse(
                                "Invalid order item",
                                new List<string> { $"Item {i + 1}: Price cannot be negative" }
                            ));
                        }

                        // Only the sign is checked here; TotalPrice is not compared with Price ×
                        // Quantity in this method (the sample 7 × 320 = 2240 matches only by
                        // construction).
                        if (item.TotalPrice < 0)
                        {
                            return BadRequest(ApiResponse<object>.ErrorResponse(
                                "Invalid order item",
                                new List<string> { $"Item {i + 1}: Total Price cannot be negative" }
                            ));
                        }

                        // Both discount checks apply only when a percentage is present; without
                        // it, DiscountedPrice is not inspected.
                        if (item.DiscountPercentage.HasValue)
                        {
                            // Both bounds are inclusive: 0 and 100 pass, while -1 or 100.5 fail.
                            if (item.DiscountPercentage.Value < 0 || item.DiscountPercentage.Value > 100)
                            {
                                return BadRequest(ApiResponse<object>.ErrorResponse(
                                    "Invalid order item",
                                    new List<string> { $"Item {i + 1}: Discount percentage must be between 0 and 100" }
                                ));
                            }

                            // Only the presence of DiscountedPrice is required; its value is not
                            // checked against Price or the percentage here.
                            if (item.DiscountedPrice == null)
                            {
                                return BadRequest(ApiResponse<object>.ErrorResponse(
                                    "Invalid order item",
                                    new List<string> { $"Item {i + 1}: Discounted price is required when discount percentage is provided" }
                                ));
                            }
                        }
                    }
                }
                catch (JsonException jsonEx)
                {
                    // Long input is cut to its first 200 characters with "..." appended, which
                    // keeps the error response bounded.
                    var receivedJson = orderItems.Length > 200 ? orderItems.Substring(0, 200) + "..." : orderItems;
                    // The length guard matters: form input '' becomes "" after quote removal,
                    // Deserialize throws JsonException on empty text, and both start and end
                    // report "empty".
                    var startsWith = orderItems.Length > 0 ? orderItems[0].ToString() : "empty";
                    // Takes the final character after all cleanup, i.e. the exact text that failed
                    // to parse.
                    var endsWith = orderItems.Length > 0 ? orderItems[orderItems.Length - 1].ToString() : "empty";
                    
                    // Stays empty when the text starts with '[' and ends with ']', for example
                    // when the array itself holds malformed JSON; the empty hint is still added to
                    // the list.
                    var errorHint = "";
                    // The branches are tried in order, so the first one that matches sets the
                    // hint.
                    if (startsWith == "{" && endsWith == "}")
                    {
                        errorHint = "ERROR: You sent a single object {...}. The API expects an ARRAY of objects [{...}]. Wrap your object in square brackets!";
                    }
                    else if (startsWith != "[")
                    {
                        errorHint = $"ERROR: JSON must start with '[' (array), but yours starts with '{startsWith}'";
                    }
                    else if (endsWith != "]")
                    {
                        errorHint = $"ERROR: JSON must end with ']' (array), but yours ends with '{endsWith}'";
                    }
                    
                    // The parser's message, the hint, the received text and its first and last
                    // characters are followed by fixed guidance lines. Blank strings in the list
                    // act as separators for the client.
                    return BadRequest(ApiResponse<object>.ErrorResponse(
                        "Invalid JSON format for order items",
                        new List<string> 
                        { 
                            $"JSON Error: {jsonEx.Message}",
                            errorHint,
                            $"Received (first 200 chars): {receivedJson}",
                            $"String length: {orderItems.Length}",
                            $"Starts with: '{startsWith}'",
                            $"Ends with: '{endsWith}'",
                            "",
                            "Common Mistakes:",
                            "1. Sending single object {...} instead of array [{...}]",
                            "2. Wrapping JSON in quotes in Swagger",
                            "3. Using single quotes instead of double quotes",
                            "",
                            "Correct format for ONE item:",
                            "[{\"productId\":\"guid\",\"productName\":\"Name\",\"quantity\":7,\"price\":320,\"totalPrice\":2240}]",
                            "",
                            "Correct format for TWO items:",
                            "[{\"productId\":\"guid1\",...},{\"productId\":\"guid2\",...}]"
                        }
                    ));
                }

                // Create the DTO
                var dto = new PlaceOrderOnBehalfDto
                {
                    CustomerId = customerId,
                    OrderItems = parsedOrderItems,
                    ShippingAddressId = shippingAddressId,
                    PaymentMethod = paymentMethod,
                    Notes = notes,
                    OrderFulFillBy = orderFulFillBy
                };

                // Validate DTO
                var validationContext = new System.ComponentModel.DataAnnotations.ValidationContext(dto);
                // Collects the validation failures found by TryValidateObject.
                var validationResults = new List<System.ComponentModel.DataAnnotations.ValidationResult>();
                // With validateAllProperties true, every annotated property of the DTO is checked.
                // Validator does not descend into the objects inside OrderItems, so per-item rules
                // come only from the loop above.
                if (!System.ComponentModel.DataAnnotations.Validator.TryValidateObject(dto, validationContext, validationResults, validateAllProperties: true))
                {
                    // A result without a message becomes "Validation error", so the list never
                    // holds null entries.
                    var errors = validationResults.Select(vr => vr.ErrorMessage ?? "Validation error").ToList();
                    return BadRequest(ApiResponse<object>.ErrorResponse(
                        "Validation failed",
                        errors
                    ));
                }

                // These stay null, null and 0 when no usable file arrives, and the service
                // receives them as they are.
                Stream? proofStream = null;
                string? fileName = null;
                long fileSize = 0;

                // A file part of length 0 is treated as if no file were sent.
                if (proofFile != null && proofFile.Length > 0)
                {
                    // The stream is opened here and passed to the service without being disposed
                    // in this method.
                    proofStream = proofFile.OpenReadStream();
                    fileName = proofFile.FileName;
                    fileSize = proofFile.Length;
                }

                // The executive id, the validated DTO and the optional file data are the service's
                // only inputs; the raw form fields are not passed separately.
                var (success, message, response) = await _salesOrderService.PlaceOrderOnBehalfAsync(
                    salesExecutiveId, dto, proofStream, fileName, fileSize);

                if (!success)
                {
                    // Any failure reported by the service becomes 400, including failures that
                    // mention a missing record.
                    return BadRequest(ApiResponse<OrderResponseDto>.ErrorResponse(
                        message,
                        new List<string> { message }
                    ));
                }

                // The created order DTO is returned with the service message.
                return Ok(ApiResponse<OrderResponseDto>.SuccessResponse(response, message));
            }
            catch (Exception ex)
            {
                // An exception from the file stream or the service also ends up here as a 500.
                await _errorLogger.LogErrorAsync(ex, "PlaceOrderOnBehalf", "/api/salesorder/place-order");
                return StatusCode(500, ApiResponse<object>.ErrorResponse(
                    "An error occurred while placing order",
                    new List<string> { ex.Message }
                ));
            }
        }

        /// <summary>
        /// Get order details by order ID (only for orders created by the logged-in sales executive)
        /// </summary>
        /// <param name="orderId">Order ID</param>
        /// <returns>Order details</returns>
        [HttpGet("order/{orderId}")]
        [CombinedAuth]
        [ProducesResponseType(typeof(ApiResponse<OrderResponseDto>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 403)]
        [ProducesResponseType(typeof(ApiResponse<object>), 404)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<OrderResponseDto>>> GetOrder(Guid orderId)
        {
            // Uses the same id-then-role checks as the list endpoints.
            try
            {
                // Get user ID from token
                var userIdClaim = HttpContext.Items["UserId"]?.ToString();
                var userRoleClaim = HttpContext.Items["UserRole"]?.ToString();

                if (string.IsNullOrEmpty(userIdClaim) || !Guid.TryParse(userIdClaim, out var salesExecutiveId))
                {
                    return Unauthorized(ApiResponse<object>.ErrorResponse(
                        "User authentication failed",
                        new List<string> { "Invalid user ID in token" }
                    ));
                }

                // Validate user role - only Sales Executives can access this
                if (!UserRoles.IsOtpAllowedRole(userRoleClaim ?? ""))
                {
                    return StatusCode(403, ApiResponse<object>.ErrorResponse(
                        "Access denied",
                        new List<string> { "Sales Executives role required" }
                    ));
                }

                // Both ids go to the service, so the lookup is tied to the calling executive as
                // well as the order.
                var (success, message, order) = await _salesOrderService.GetOrderDetailsAsync(orderId, salesExecutiveId);

                if (!success)
                {
                    // The status code depends on the message text: "Order Not Found" contains "not
                    // found" ignoring case and gives 404, and any other failure message gives 400.
                    if (message.Contains("not found", StringComparison.OrdinalIgnoreCase))
                    {
                        return NotFound(ApiResponse<OrderResponseDto>.ErrorResponse(
                            message,
                            new List<string> { message }
                        ));
                    }
                    return BadRequest(ApiResponse<OrderResponseDto>.ErrorResponse(
                        message,
                        new List<string> { message }
                    ));
                }

                return Ok(ApiResponse<OrderResponseDto>.SuccessResponse(order, message));
            }
            catch (Exception ex)
            {
                // Unlike the other actions, the logged path includes the requested orderId.
                await _errorLogger.LogErrorAsync(ex, "GetOrder", $"/api/salesorder/order/{orderId}");
                return StatusCode(500, ApiResponse<object>.ErrorResponse(
                    "An error occurred while retrieving order details",
                    new List<string> { ex.Message }
                ));
            }
        }

        /// <summary>
        /// Update order item quantities
        /// </summary>
        /// <param name="request">Update quantity request containing order ID and updated items</param>
        /// <returns>Success response</returns>
        [HttpPost("update-quantities")]
        [CombinedAuth]
        [ProducesResponseType(typeof(ApiResponse<object>), 200)]
        [ProducesResponseType(typeof(ApiResponse<object>), 400)]
        [ProducesResponseType(typeof(ApiResponse<object>), 401)]
        [ProducesResponseType(typeof(ApiResponse<object>), 403)]
        [ProducesResponseType(typeof(ApiResponse<object>), 404)]
        [ProducesResponseType(typeof(ApiResponse<object>), 500)]
        public async Task<ActionResult<ApiResponse<object>>> UpdateOrderQuantities([FromBody] UpdateQuantityRequest request)
        {
            // No ModelState check runs in this action; the request goes straight to the id and
            // role checks.
            try
            {
                // Get user ID from token
                var userIdClaim = HttpContext.Items["UserId"]?.ToString();
                var userRoleClaim = HttpContext.Items["UserRole"]?.ToString();

                if (string.IsNullOrEmpty(userIdClaim) || !Guid.TryParse(userIdClaim, out var salesExecutiveId))
                {
                    return Unauthorized(ApiResponse<object>.ErrorResponse(
                        "User authentication failed",
                        new List<string> { "Invalid user ID in token" }
                    ));
                }

                // Validate user role - only Sales Executives can access this
                if (!UserRoles.IsOtpAllowedRole(userRoleClaim ?? ""))
                {
                    return StatusCode(403, ApiResponse<object>.ErrorResponse(
                        "Access denied",
                        new List<string> { "Sales Executives role required" }
                    ));
                }

                // Verify order exists and belongs to the sales executive
                var (orderSuccess, orderMessage, order) = await _salesOrderService.GetOrderDetailsAsync(request.OrderId, salesExecutiveId);
                // Only the success flag and message of this lookup are used; the returned order is
                // not used later in this method.
                if (!orderSuccess)
                {
                    // Uses the same "not found" text test as GetOrder to choose between 404 and
                    // 400.
                    if (orderMessage.Contains("not found", StringComparison.OrdinalIgnoreCase))
                    {
                        return NotFound(ApiResponse<object>.ErrorResponse(
                            orderMessage,
                            new List<string> { orderMessage }
                        ));
                    }
                    return BadRequest(ApiResponse<object>.ErrorResponse(
                        orderMessage,
                        new List<string> { orderMessage }
                    ));
                }

                // Update order quantities
                var (updateSuccess, updateMessage) = await _orderService.UpdateOrderQuantitiesAsync(request);

                // The update call receives the whole request but not the executive id, so the
                // ownership check rests on the lookup above.
                if (!updateSuccess)
                {
                    // Failures from the order service are mapped by the same text rule, so a
                    // missing order or item reported as "not found" gives 404.
                    if (updateMessage.Contains("not found", StringComparison.OrdinalIgnoreCase))
                    {
                        return NotFound(ApiResponse<object>.ErrorResponse(
                            updateMessage,
                            new List<string> { updateMessage }
                        ));
                    }
                    return BadRequest(ApiResponse<object>.ErrorResponse(
                        updateMessage,
                        new List<string> { updateMessage }
                    ));
                }

                // A successful update returns no data, only the service message.
                return Ok(ApiResponse<object>.SuccessResponse(null, updateMessage));
            }
            catch (Exception ex)
            {
                // A failure in either the lookup or the update ends here with a 500.
                await _errorLogger.LogErrorAsync(ex, "UpdateOrderQuantities", "/api/salesorder/update-quantities");
                return StatusCode(500, ApiResponse<object>.ErrorResponse(
                    "An error occurred while updating order quantity",
                    new List<string> { ex.Message }
                ));
            }
        }
    }
}
