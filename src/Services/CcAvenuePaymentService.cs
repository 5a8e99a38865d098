/*
 * Builds the gateway's encrypted payment request, records a PaymentTransaction that ties it to the
 * user's pending approved orders, and marks those orders paid when the gateway's reply or a status
 * query reports payment. PreparePaymentRequestAsync must run first. It saves the transaction whose
 * CcAvenueOrderId is the order_id the gateway later echoes back, and ProcessPaymentResponseAsync,
 * GetOrderDetailsAsync and OrderStatusTrackerAsync look the transaction up by that id. The
 * comma-joined OrderIds on the transaction is the shared state that GetOrdersAsync turns back into
 * tracked orders for MarkPaid. Every encryption and decryption goes through CcAvenueCrypto with
 * the configured WorkingKey, and server-to-server commands go through CallGatewayAsync.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using DorveLia_DataAccess.Data;
using DorveLia_Models.Entities;
using DorveLia_Services.Interfaces;

namespace DorveLia_Services
{
    /// <summary>
    /// Payments through the CCAvenue gateway: the encrypted request form for the payment page, the
    /// gateway's encrypted answer, and its status, tracker and refund API calls.
    /// </summary>
    public class CcAvenuePaymentService : ICcAvenuePaymentService
    {
        private readonly ApplicationDbContext _context;
        /// <summary>
        /// Holds the CcAvenueSettings section; the keys read from it are WorkingKey, MerchantId,
        /// RedirectUrl, CancelUrl, AccessCode, PaymentUrl and ApiUrl.
        /// </summary>
        private readonly IConfigurationSection _settings;
        private readonly HttpClient _httpClient;

        public CcAvenuePaymentService(ApplicationDbContext context, IConfiguration configuration, IHttpClientFactory httpClientFactory)
        {
            _context = context;
            _settings = configuration.GetSection("CcAvenueSettings");
            _httpClient = httpClientFactory.CreateClient();
        }

        /// <summary>
        /// Falls back to an empty string when the setting is missing, so CcAvenueCrypto never
        /// receives a null key.
        /// </summary>
        private string WorkingKey => _settings["WorkingKey"] ?? string.Empty;

        /// <summary>
        /// The amount is taken from the caller and is not computed from the orders collected here.
        /// The returned form is meant to be posted to the returned PaymentUrl, and the returned
        /// order id is the key the gateway will send back.
        /// </summary>
        public async Task<(Dictionary<string, string> Form, string RequestUrl, string OrderId)> PreparePaymentRequestAsync(Guid userId, decimal amount)
        {
            // Snapshots which orders this payment covers: the user's non-deleted orders with
            // payment Pending and approval Approved. Orders approved after this call are not part
            // of the transaction.
            var orderIds = await _context.Orders
                .Where(o => o.UserId == userId && !o.IsDeleted && o.PaymentStatus == "Pending" && o.ApprovalStatus == "Approved")
                .Select(o => o.OrderId)
                .ToListAsync();
            // If the user is not found, the billing name, phone and email are sent as empty
            // strings.
            var user = await _context.Users.FindAsync(userId);

            var transaction = new PaymentTransaction
            {
                TransactionId = Guid.NewGuid(),
                UserId = userId,
                CcAvenueOrderId = "PAY" + DateTime.UtcNow.ToString("yyyyMMddHHmmssfff"),
                Amount = amount,
                OrderIds = string.Join(",", orderIds),
                CreatedAt = DateTime.UtcNow
            };
            _context.PaymentTransactions.Add(transaction);
            // The transaction is saved before the form is returned, so the row already exists when
            // the gateway redirects back with this order_id.
            await _context.SaveChangesAsync();

            var parameters = new Dictionary<string, string>
            {
                { "merchant_id", _settings["MerchantId"] ?? "" },
                { "order_id", transaction.CcAvenueOrderId },
                { "amount", amount.ToString("F2", CultureInfo.InvariantCulture) },
                { "currency", "INR" },
                { "redirect_url", _settings["RedirectUrl"] ?? "" },
                { "cancel_url", _settings["CancelUrl"] ?? "" },
                { "language", "EN" },
                { "billing_name", user?.FullName ?? "" },
                { "billing_tel", user?.MobileNumber ?? "" },
                { "billing_email", user?.Email ?? "" }
            };
            // Only the encrypted blob and the access code are posted. All merchant fields travel
            // inside encRequest.
            var form = new Dictionary<string, string>
            {
                { "encRequest", await GenerateChecksumAsync(parameters) },
                { "access_code", _settings["AccessCode"] ?? "" }
            };
            return (form, _settings["PaymentUrl"] ?? "", transaction.CcAvenueOrderId);
        }

        /// <summary>
        /// Decrypts the gateway's reply, stores its tracking id and status on the matching
        /// transaction, and marks the covered orders paid only when the status is "Success".
        /// </summary>
        public async Task<(bool Success, string Message, PaymentTransaction? Transaction, string? OrderMessage, string? OrderNumbers)> ProcessPaymentResponseAsync(string encResp)
        {
            // The decrypted text is a key=value&... string, so it is parsed like a query string.
            // Field returns "" for any key that is absent.
            var response = QueryHelpers.ParseQuery(CcAvenueCrypto.Decrypt(encResp, WorkingKey));
            string Field(string name) => response.TryGetValue(name, out var value) ? value.ToString() : "";

            var gatewayOrderId = Field("order_id");
            // Matches on the order_id that PreparePaymentRequestAsync generated and the gateway
            // echoed back.
            var transaction = await _context.PaymentTransactions.FirstOrDefaultAsync(t => t.CcAvenueOrderId == gatewayOrderId);
            if (transaction == null)
            {
                return (false, "Payment transaction not found", null, null, null);
            }

            var status = Field("order_status");
            transaction.CcAvenueTrackingId = Field("tracking_id");
            // The gateway's status is stored as received, also when the payment failed.
            transaction.PaymentStatus = status;
            var orders = await GetOrdersAsync(transaction);
            var orderNumbers = string.Join(",", orders.Select(o => o.OrderNumber));
            // Only the exact value "Success" counts as paid; any other status leaves the orders
            // unchanged.
            var success = status == "Success";
            if (success)
            {
                MarkPaid(orders);
            }
            // One save persists the transaction fields and any order changes together.
            await _context.SaveChangesAsync();

            if (success)
            {
                return (true, "Payment successful", transaction, $"{orders.Count} order(s) marked as paid", orderNumbers);
            }
            // Takes the first non-empty value of failure_message and then status_message. If both
            // are empty, FirstOrDefault yields null and the text falls back to "Payment " plus the
            // status, for example "Payment Aborted".
            var message = new[] { Field("failure_message"), Field("status_message") }.FirstOrDefault(m => m != "") ?? $"Payment {status}";
            return (false, message, transaction, null, orderNumbers);
        }

        /// <summary>
        /// Only reads from the gateway: it sends order_no alone and changes nothing in the
        /// database, unlike OrderStatusTrackerAsync.
        /// </summary>
        public async Task<(bool Success, string Status, object? Details)> QueryTransactionStatusAsync(string orderId)
        {
            var (ok, error, answer) = await CallGatewayAsync("orderStatusTracker", new { order_no = orderId });
            // The status is the answer's order_status field, or "" when that field is absent.
            return ok ? (true, Text(answer, "order_status"), answer) : (false, error, null);
        }

        public async Task<(bool Success, object? Data, string? Error)> GetOrderDetailsAsync(string orderId)
        {
            // Looks up the local record only; it makes no gateway call.
            var transaction = await _context.PaymentTransactions.FirstOrDefaultAsync(t => t.CcAvenueOrderId == orderId);
            if (transaction == null)
            {
                return (false, null, "Payment transaction not found");
            }

            var orders = await GetOrdersAsync(transaction);
            return (true, new
            {
                transaction.CcAvenueOrderId,
                transaction.CcAvenueTrackingId,
                transaction.UserId,
                transaction.Amount,
                transaction.PaymentStatus,
                transaction.CreatedAt,
                Orders = orders.Select(o => new { o.OrderId, o.OrderNumber, o.TotalAmount, o.PendingAmount, o.PaymentStatus })
            }, null);
        }

        /// <summary>
        /// The merchant parameters as key=value pairs joined by '&amp;', encrypted with the working key.
        /// </summary>
        public Task<string> GenerateChecksumAsync(Dictionary<string, string> parameters)
        {
            // Joins each pair as key=value with '&' and no URL encoding, for example
            // "currency=INR&language=EN".
            var plain = string.Join("&", parameters.Select(p => $"{p.Key}={p.Value}"));
            // The work is synchronous, so its result is wrapped in an already completed task.
            return Task.FromResult(CcAvenueCrypto.Encrypt(plain, WorkingKey));
        }

        public async Task<(bool Success, string Message, object? Details)> InitiateRefundAsync(string orderId, string trackingId, decimal amount, string refundReason)
        {
            // reference_no carries the gateway tracking id, and refund_ref_no carries the order id
            // given by the caller.
            var (ok, error, answer) = await CallGatewayAsync("refundOrder", new
            {
                reference_no = trackingId,
                refund_amount = amount.ToString("F2", CultureInfo.InvariantCulture),
                refund_ref_no = orderId
            });
            if (!ok)
            {
                return (false, error, null);
            }
            // The refund counts as accepted only when refund_status is "0". Otherwise the answer's
            // reason field becomes the message.
            var refunded = Text(answer, "refund_status") == "0";
            return (refunded, refunded ? $"Refund initiated: {refundReason}" : Text(answer, "reason"), answer);
        }

        public async Task<(bool Success, string Status, object? Details)> OrderStatusTrackerAsync(string orderId, string? trackingId)
        {
            // A null trackingId is sent as an empty reference_no, so the lookup relies on
            // order_no.
            var (ok, error, answer) = await CallGatewayAsync("orderStatusTracker", new { reference_no = trackingId ?? "", order_no = orderId });
            if (!ok)
            {
                return (false, error, null);
            }

            var status = Text(answer, "order_status");
            var transaction = await _context.PaymentTransactions.FirstOrDefaultAsync(t => t.CcAvenueOrderId == orderId);
            // For an order id with no local transaction, the gateway status is still returned, but
            // nothing is saved.
            if (transaction != null)
            {
                var paid = status is "Successful" or "Shipped";
                // Maps "Successful" and "Shipped" to "Success", which is the value
                // ProcessPaymentResponseAsync treats as paid. "Initiated" and "Awaited" map to
                // "Pending", and any other status is stored as it is.
                transaction.PaymentStatus = paid ? "Success" : status is "Initiated" or "Awaited" ? "Pending" : status;
                if (paid)
                {
                    MarkPaid(await GetOrdersAsync(transaction));
                }
                await _context.SaveChangesAsync();
            }
            return (true, status, answer);
        }

        /// <summary>
        /// Posts one encrypted JSON command to the gateway's API and decrypts its answer.
        /// </summary>
        private async Task<(bool Success, string Error, JsonElement Answer)> CallGatewayAsync(string command, object payload)
        {
            // The payload is serialized to JSON and then encrypted. The other fields tell the API
            // which command to run and that both the request and the response are JSON.
            var form = new Dictionary<string, string>
            {
                { "enc_request", CcAvenueCrypto.Encrypt(JsonSerializer.Serialize(payload), WorkingKey) },
                { "access_code", _settings["AccessCode"] ?? "" },
                { "command", command },
                { "request_type", "JSON" },
                { "response_type", "JSON" },
                { "version", "1.2" }
            };
            using var response = await _httpClient.PostAsync(_settings["ApiUrl"], new FormUrlEncodedContent(form));
            // The API answers with form-encoded text, not JSON, so it is parsed as a query string
            // first.
            var answer = QueryHelpers.ParseQuery(await response.Content.ReadAsStringAsync());
            var encResponse = answer.TryGetValue("enc_response", out var value) ? value.ToString() : "";
            // A missing status or any status other than "0" is treated as refusal. In that case
            // the enc_response text is returned as the error without being decrypted, or a fixed
            // message is used when it is empty.
            if (!answer.TryGetValue("status", out var status) || status != "0")
            {
                return (false, encResponse != "" ? encResponse : "The payment gateway refused the request", default);
            }
            using var document = JsonDocument.Parse(CcAvenueCrypto.Decrypt(encResponse, WorkingKey));
            // The element is cloned because the JsonDocument is disposed when the method returns,
            // and the clone stays valid afterwards.
            return (true, "", document.RootElement.Clone());
        }

        private static string Text(JsonElement answer, string name)
        {
            // Returns the string value for JSON strings and the raw JSON text for other kinds of
            // value, or "" when the property is missing.
            return answer.TryGetProperty(name, out var value) ? value.ToString() : "";
        }

        private async Task<List<Order>> GetOrdersAsync(PaymentTransaction transaction)
        {
            // Empty entries are dropped, so an empty OrderIds yields an empty list. A malformed id
            // makes Guid.Parse throw.
            var orderIds = transaction.OrderIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList();
            return await _context.Orders.Where(o => orderIds.Contains(o.OrderId)).ToListAsync();
        }

        /// <summary>
        /// Only changes tracked entities; the caller must save changes afterwards.
        /// </summary>
        private static void MarkPaid(List<Order> orders)
        {
            foreach (var order in orders)
            {
                order.PaymentStatus = "Paid";
                order.PendingAmount = 0;
            }
        }
    }
}
