/*
 * Runs a gateway card-payment flow over HTTP. A signed-in customer starts a payment for the summed
 * pending balance of their approved orders. The gateway then posts an encrypted result to
 * anonymous response and cancel endpoints, and those send the browser to frontend success or
 * failure pages taken from the CcAvenueSettings configuration section. Other endpoints pass
 * status, order-detail, checksum and refund calls to the injected payment service, and an admin
 * sync re-queries recent unsettled transactions. Each action catches its own exceptions, logs
 * them, and answers with a JSON error or a failure redirect.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using DorveLia_Services.Interfaces;
using DorveLia_DataAccess.ErrorLogging;

using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.Entities;

namespace VelvoRix.Controllers
{
    /// <summary>
    /// The [controller] token makes every route below resolve under api/Payment.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class PaymentController : ControllerBase
    {
        /// <summary>
        /// Every gateway operation goes through this service; the controller only prepares inputs
        /// and shapes the tuples it returns.
        /// </summary>
        private readonly ICcAvenuePaymentService _paymentService;
        private readonly IErrorLogger _errorLogger;
        /// <summary>
        /// Used directly for two queries: summing a customer's payable orders and listing
        /// transactions for the admin sync.
        /// </summary>
        private readonly ApplicationDbContext _context;
        /// <summary>
        /// Gateway settings and frontend URLs are read from keys under CcAvenueSettings; a missing
        /// key reads as null.
        /// </summary>
        private readonly IConfiguration _configuration;

        public PaymentController(
            ICcAvenuePaymentService paymentService, 
            IErrorLogger errorLogger,
            ApplicationDbContext context,
            IConfiguration configuration)
        {
            _paymentService = paymentService;
            _errorLogger = errorLogger;
            _context = context;
            _configuration = configuration;
        }

        /// <summary>
        /// The userId in the route must belong to the signed-in caller, which the first check
        /// enforces.
        /// </summary>
        [HttpGet("initiate/{userId}")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        public async Task<IActionResult> InitiatePayment(Guid userId)
        {
            try
            {
                // If the NameIdentifier claim is missing or is not a Guid, TryParse fails, so the
                // request gets 403 just as a mismatched id does.
                if (!Guid.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var callerId) || callerId != userId)
                {
                    return StatusCode(403, new { success = false, message = "Customers can only pay their own orders." });
                }

                // Only orders that are not deleted, still Pending for payment and already Approved
                // count. For example, approved pending orders of 500 and 250 give 750, while a
                // third order awaiting approval is left out.
                var totalPending = await _context.Orders
                    .Where(o => o.UserId == userId && !o.IsDeleted && o.PaymentStatus == "Pending" && o.ApprovalStatus == "Approved")
                    .SumAsync(o => o.PendingAmount);

                // A zero or negative total covers both no matching orders and orders with nothing
                // left to pay, so no gateway request is prepared for them.
                if (totalPending <= 0) return BadRequest(new { success = false, message = "No pending payments found for this customer." });

                // The service returns the form fields, the URL they must be posted to, and the
                // order id it assigned; the client submits the form itself.
                var (form, requestUrl, orderId) = await _paymentService.PreparePaymentRequestAsync(userId, totalPending);
                return Ok(new { success = true, form = form, requestUrl = requestUrl, orderId = orderId });
            }
            catch (Exception ex)
            {
                // Logged with the action name and request path before the 500 reply.
                await _errorLogger.LogErrorAsync(ex, "InitiatePayment", Request.Path);
                return StatusCode(500, new { success = false, message = "An error occurred: " + ex.Message });
            }
        }

        /// <summary>
        /// This endpoint accepts unauthenticated posts. The outcome comes only from the encResp
        /// form field, and every path ends in a browser redirect rather than JSON.
        /// </summary>
        [HttpPost("response")]
        [AllowAnonymous]
        public async Task<IActionResult> HandleResponse()
        {
            try
            {
                // Request.Form throws when the body is not form content; that exception lands in
                // the catch below and ends in the InternalServerError redirect.
                var encResp = Request.Form["encResp"];
                if (string.IsNullOrEmpty(encResp))
                {
                    // Only form key names are logged, not their values, and HasFormContentType
                    // guards the read.
                    var formKeys = Request.HasFormContentType ? string.Join(",", Request.Form.Keys) : "No form body";
                    await _errorLogger.LogErrorAsync(new Exception("CCAvenue HandleResponse: encResp is null or empty. Form keys received: " + formKeys), "HandleResponse", Request.Path);
                    // Falls back to the site root when no failure URL is configured.
                    return Redirect(_configuration["CcAvenueSettings:FrontendFailureUrl"] ?? "/");
                }

                // The tuple carries a success flag, a message, the transaction record, and an
                // optional order message and order-number list used in the redirect query.
                var (success, message, transaction, orderMessage, orderNumbers) = await _paymentService.ProcessPaymentResponseAsync(encResp.ToString());

                if (success)
                {
                    var successUrl = _configuration["CcAvenueSettings:FrontendSuccessUrl"];
                    // Tracking id and amount are appended without encoding. When the transaction
                    // is null, both interpolate as empty strings, e.g. "/ok?trackingId=&amount=".
                    var redirectTarget = $"{successUrl}?trackingId={transaction?.CcAvenueTrackingId}&amount={transaction?.Amount}";
                    if (!string.IsNullOrEmpty(orderNumbers))
                    {
                        // Encoding keeps separators or spaces in the order-number list from
                        // breaking the query string.
                        redirectTarget += $"&orderNumbers={System.Net.WebUtility.UrlEncode(orderNumbers)}";
                    }
                    if (!string.IsNullOrEmpty(orderMessage))
                    {
                        redirectTarget += $"&orderMessage={System.Net.WebUtility.UrlEncode(orderMessage)}";
                    }
                    return Redirect(redirectTarget);
                }
                else
                {
                    await _errorLogger.LogErrorAsync(new Exception("CCAvenue HandleResponse Failure: " + message), "HandleResponse", Request.Path);

                    // If the failure URL is not configured, concatenating null yields just
                    // "?error=...", a redirect relative to the current path.
                    var failureUrl = _configuration["CcAvenueSettings:FrontendFailureUrl"] + "?error=" + System.Net.WebUtility.UrlEncode(message);
                    if (!string.IsNullOrEmpty(orderNumbers))
                    {
                        failureUrl += $"&orderNumbers={System.Net.WebUtility.UrlEncode(orderNumbers)}";
                    }
                    return Redirect(failureUrl);
                }
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "HandleResponse", Request.Path);
                // A fixed error code is sent instead of the exception text.
                return Redirect(_configuration["CcAvenueSettings:FrontendFailureUrl"] + "?error=InternalServerError");
            }
        }

        [HttpPost("cancel")]
        [AllowAnonymous]
        public async Task<IActionResult> HandleCancel()
        {
            try
            {
                // Every cancel call is logged, whatever its body, so each one leaves a record.
                var formKeys = Request.HasFormContentType ? string.Join(",", Request.Form.Keys) : "No form body";
                await _errorLogger.LogErrorAsync(new Exception("CCAvenue HandleCancel invoked. Form keys received: " + formKeys), "HandleCancel", Request.Path);

                // Unlike the read above, this one is not guarded, so a non-form body throws and
                // takes the catch path.
                var encResp = Request.Form["encResp"];
                if (string.IsNullOrEmpty(encResp))
                {
                    await _errorLogger.LogErrorAsync(new Exception("CCAvenue HandleResponse: encResp is null or empty. Form keys received: " + formKeys), "HandleResponse", Request.Path);
                    return Redirect(_configuration["CcAvenueSettings:FrontendFailureUrl"] ?? "/");
                }

                // The response still goes through the service, but only the order numbers are used
                // here; the redirect reports cancellation whatever the success flag says.
                var (success, message, transaction, orderMessage, orderNumbers) = await _paymentService.ProcessPaymentResponseAsync(encResp.ToString());

                var failureUrl = _configuration["CcAvenueSettings:FrontendFailureUrl"] + "?error=PaymentCancelled";
                if (!string.IsNullOrEmpty(orderNumbers))
                {
                    failureUrl += $"&orderNumbers={System.Net.WebUtility.UrlEncode(orderNumbers)}";
                }
                return Redirect(failureUrl);
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "HandleCancel", Request.Path);
                // Even an exception ends in the same PaymentCancelled redirect the normal path
                // uses.
                return Redirect(_configuration["CcAvenueSettings:FrontendFailureUrl"] + "?error=PaymentCancelled");
            }
        }

        [HttpGet("status/{orderId}")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        public async Task<IActionResult> GetStatus(string orderId)
        {
            try
            {
                // A failure reported inside the tuple still comes back as 200 with success false;
                // only a thrown exception produces 400.
                var (success, status, details) = await _paymentService.QueryTransactionStatusAsync(orderId);
                return Ok(new { success = success, status = status, details = details });
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetStatus", Request.Path);
                return BadRequest(new { success = false, message = ex.Message });
            }
        }

        [HttpGet("details/{orderId}")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        public async Task<IActionResult> GetOrderDetails(string orderId)
        {
            try
            {
                // Same pattern: service-reported errors travel in the error field with a 200, and
                // exceptions become 400.
                var (success, data, error) = await _paymentService.GetOrderDetailsAsync(orderId);
                return Ok(new { success = success, data = data, error = error });
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GetOrderDetails", Request.Path);
                return BadRequest(new { success = false, message = ex.Message });
            }
        }

        [HttpPost("generate-checksum")]
        [Microsoft.AspNetCore.Authorization.Authorize]
        public async Task<IActionResult> GenerateChecksum([FromBody] ChecksumRequest request)
        {
            try
            {
                // Only order id and amount are required; all billing fields may be omitted.
                if (string.IsNullOrEmpty(request.OrderId)) return BadRequest(new { success = false, message = "OrderId is required" });
                if (request.Amount <= 0) return BadRequest(new { success = false, message = "Amount is required" });

                // Merchant id and URLs come from configuration and become empty strings when
                // missing, while billing_country defaults to India. F2 gives two decimals, e.g.
                // 750.5 becomes "750.50", using the current culture's decimal separator.
                var parameters = new Dictionary<string, string>
                {
                    { "merchant_id", _configuration["CcAvenueSettings:MerchantId"] ?? "" },
                    { "order_id", request.OrderId },
                    { "amount", request.Amount.ToString("F2") },
                    { "currency", "INR" },
                    { "redirect_url", _configuration["CcAvenueSettings:RedirectUrl"] ?? "" },
                    { "cancel_url", _configuration["CcAvenueSettings:CancelUrl"] ?? "" },
                    { "language", "EN" },
                    { "billing_name", request.BillingName ?? "" },
                    { "billing_address", request.BillingAddress ?? "" },
                    { "billing_city", request.BillingCity ?? "" },
                    { "billing_state", request.BillingState ?? "" },
                    { "billing_zip", request.BillingZip ?? "" },
                    { "billing_country", request.BillingCountry ?? "India" },
                    { "billing_tel", request.BillingTel ?? "" },
                    { "billing_email", request.BillingEmail ?? "" }
                };

                // Only the resulting checksum is returned, together with the order id, amount, and
                // the payment URL and access code from configuration.
                var checksum = await _paymentService.GenerateChecksumAsync(parameters);

                return Ok(new {
                    success = true,
                    data = new {
                        orderId = request.OrderId,
                        amount = request.Amount,
                        checksum = checksum,
                        redirectUrl = new { 
                            action = _configuration["CcAvenueSettings:PaymentUrl"],
                            accessCode = _configuration["CcAvenueSettings:AccessCode"]
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "GenerateChecksum", Request.Path);
                return BadRequest(new { success = false, message = ex.Message });
            }
        }

        /// <summary>
        /// Restricted to the Admin role; the body fields go straight to the service without checks
        /// here.
        /// </summary>
        [HttpPost("refund")]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin")]
        public async Task<IActionResult> Refund([FromBody] RefundRequest request)
        {
            try
            {
                // A missing reason is replaced with a generic refund text before the call.
                var (success, message, details) = await _paymentService.InitiateRefundAsync(
                    request.OrderId, 
                    request.TrackingId, 
                    request.Amount, 
                    request.RefundReason ?? "Refund for Order");

                // Property names come from the tuple variables: success, message, details.
                return Ok(new { success, message, details });
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "Refund", Request.Path);
                return BadRequest(new { success = false, message = ex.Message });
            }
        }

        [HttpPost("sync-status")]
        [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin")]
        public async Task<IActionResult> SyncStatus()
        {
            // Rows with no tracking id are picked up whatever their status, within the same
            // one-day window, whose cutoff is computed from DateTime.UtcNow.
            try
            {
                // Sync transactions from the last 24 hours that are still pending
                var recentTransactions = await _context.PaymentTransactions
                    .Where(t => (t.PaymentStatus == "Pending" || string.IsNullOrEmpty(t.CcAvenueTrackingId)) && 
                                t.CreatedAt >= DateTime.UtcNow.AddDays(-1))
                    .ToListAsync();

                var results = new List<object>();
                // Transactions are queried one at a time; a single thrown exception aborts the
                // loop and discards results gathered so far.
                foreach (var trans in recentTransactions)
                {
                    // The tracking id passed here may be null or empty for the rows selected by
                    // the second half of the filter.
                    var (success, status, details) = await _paymentService.OrderStatusTrackerAsync(
                        orderId: trans.CcAvenueOrderId,
                        trackingId: trans.CcAvenueTrackingId);
                    
                    results.Add(new { trans.CcAvenueOrderId, success, status, details });
                }

                // count equals the number of selected transactions and so the number of entries in
                // results.
                return Ok(new { success = true, count = recentTransactions.Count, results });
            }
            catch (Exception ex)
            {
                await _errorLogger.LogErrorAsync(ex, "SyncStatus", Request.Path);
                return BadRequest(new { success = false, message = ex.Message });
            }
        }
    }

    /// <summary>
    /// Body for generate-checksum; only OrderId and Amount are validated, and the nullable billing
    /// fields fall back to defaults when the parameters are built.
    /// </summary>
    public class ChecksumRequest
    {
        public string OrderId { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public string? BillingName { get; set; }
        public string? BillingAddress { get; set; }
        public string? BillingCity { get; set; }
        public string? BillingState { get; set; }
        public string? BillingZip { get; set; }
        public string? BillingCountry { get; set; }
        public string? BillingTel { get; set; }
        public string? BillingEmail { get; set; }
    }

    /// <summary>
    /// Body for the refund endpoint; Amount has no range check before it reaches the service.
    /// </summary>
    public class RefundRequest
    {
        public string OrderId { get; set; } = string.Empty;
        public string TrackingId { get; set; } = string.Empty;
        public decimal Amount { get; set; }
        public string? RefundReason { get; set; }
    }
}
