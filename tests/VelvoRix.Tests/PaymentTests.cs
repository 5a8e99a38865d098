/*
 * Exercises the payment flow through the gateway: starting a payment for a customer's approved
 * unpaid orders, the gateway's encrypted success, failure and cancel answers, status and detail
 * lookups, checksum generation, refunds and a bulk status sync. Tests encrypt and decrypt gateway
 * payloads with CcAvenueCrypto and the working key the program uses. They then check the redirects
 * or JSON answers as well as the stored Orders and PaymentTransactions rows. Each test instance
 * has its own customer id, which keeps its orders and transaction apart from those of other tests.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;
using DorveLia_Services;
using static VelvoRix.Tests.AppFixture;

namespace VelvoRix.Tests;

[Collection("app")]
public class PaymentTests(AppFixture app)
{
    /// <summary>
    /// This must match the working key the program encrypts with, or the payloads built and read
    /// here would not round-trip with the program.
    /// </summary>
    private const string WorkingKey = "local-working-key-not-a-secret";
    private readonly Guid _customer = Guid.NewGuid();

    /// <summary>
    /// Orders start fully owed; approval defaults to Approved, and a Pending order is used to check
    /// that unapproved orders are left out.
    /// </summary>
    private Order NewOrder(decimal amount, string approval = "Approved") => new()
    {
        OrderId = Guid.NewGuid(), OrderNumber = "SO" + Guid.NewGuid().ToString("N")[..10], UserId = _customer,
        TotalAmount = amount, PendingAmount = amount, ApprovalStatus = approval, CreatedAt = DateTime.UtcNow
    };

    /// <summary>Initiates payment for two approved orders and answers the gateway order id.</summary>
    private async Task<(string GatewayOrderId, Order First, Order Second)> InitiateAsync()
    {
        var (first, second) = (NewOrder(100), NewOrder(50.5m));
        // The 999 order still awaits approval, so the payable total is 100 + 50.5 = 150.5.
        await app.AddAsync(new User { UserId = _customer, FullName = "Dr. Pay", MobileNumber = NewMobile() }, first, second, NewOrder(999, approval: "Pending"));
        // The payment is started with a Doctor token whose user id is the customer's own.
        var answer = await Json(await app.Client("Doctor", _customer).GetAsync($"/api/Payment/initiate/{_customer}"));
        return (answer.GetProperty("orderId").GetString()!, first, second);
    }

    /// <summary>
    /// Plays the gateway calling back: the plain key=value answer is encrypted with the working key
    /// and posted as the encResp form field, with no bearer token.
    /// </summary>
    private async Task<HttpResponseMessage> PostAnswerAsync(string route, string plain) =>
        await app.Client().PostAsync(route, new FormUrlEncodedContent(new Dictionary<string, string> { ["encResp"] = CcAvenueCrypto.Encrypt(plain, WorkingKey) }));

    [Fact]
    public async Task Initiate_EncryptsTheApprovedPendingTotal_NothingToPayRefused_OnlyTheCustomerHimself()
    {
        var nobody = Guid.NewGuid();
        // A customer with no orders has nothing to pay, so starting a payment is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client("Doctor", nobody).GetAsync($"/api/Payment/initiate/{nobody}")).StatusCode);

        var (first, second) = (NewOrder(100), NewOrder(50.5m));
        await app.AddAsync(first, second, NewOrder(999, approval: "Pending"));
        // No token gives 401 and a Doctor token for someone else gives 403; only the customer's
        // own token gets through.
        Assert.Equal(HttpStatusCode.Unauthorized, (await app.Client().GetAsync($"/api/Payment/initiate/{_customer}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await app.Client("Doctor").GetAsync($"/api/Payment/initiate/{_customer}")).StatusCode);
        var answer = await Json(await app.Client("Doctor", _customer).GetAsync($"/api/Payment/initiate/{_customer}"));
        var request = CcAvenueCrypto.Decrypt(answer.GetProperty("form").GetProperty("encRequest").GetString()!, WorkingKey);
        // The pending-approval 999 order is excluded, and the amount is written with two decimals
        // as 150.50.
        Assert.Contains($"order_id={answer.GetProperty("orderId").GetString()}&amount=150.50&currency=INR", request);
        var transaction = await app.QueryAsync(db => db.PaymentTransactions.SingleAsync(t => t.UserId == _customer));
        // Starting the payment also records one Pending transaction for the full 150.5.
        Assert.Equal(("Pending", 150.5m), (transaction.PaymentStatus, transaction.Amount));
    }

    [Fact]
    public async Task Response_SuccessMarksOrdersPaid_FailureAndMissingAnswerRedirectToFailure()
    {
        var (gatewayOrderId, first, second) = await InitiateAsync();

        var failed = await PostAnswerAsync("/api/Payment/response", $"order_id={gatewayOrderId}&tracking_id=31&order_status=Failure&failure_message=Card declined");
        // The failure message travels in the query with its space encoded as +, and the orders
        // stay Pending.
        Assert.StartsWith("http://127.0.0.1:3000/payment/failure?error=Card+declined&orderNumbers=", failed.Headers.Location!.ToString());
        Assert.Equal("Pending", (await app.QueryAsync(db => db.Orders.SingleAsync(o => o.OrderId == first.OrderId))).PaymentStatus);

        var paid = await PostAnswerAsync("/api/Payment/response", $"order_id={gatewayOrderId}&tracking_id=32&order_status=Success");
        Assert.Equal(HttpStatusCode.Redirect, paid.StatusCode);
        // Success redirects with the tracking id and the amount, lists the paid order numbers, and
        // sets every approved order of the customer to Paid with nothing pending.
        Assert.StartsWith("http://127.0.0.1:3000/payment/success?trackingId=32&amount=150.5", paid.Headers.Location!.ToString());
        Assert.Contains(second.OrderNumber, paid.Headers.Location.ToString());
        var orders = await app.QueryAsync(db => db.Orders.Where(o => o.UserId == _customer && o.ApprovalStatus == "Approved").ToListAsync());
        Assert.All(orders, o => Assert.Equal(("Paid", 0m), (o.PaymentStatus, o.PendingAmount)));

        // A post without encResp still redirects, to the bare failure page.
        var empty = await app.Client().PostAsync("/api/Payment/response", new FormUrlEncodedContent(new Dictionary<string, string> { ["other"] = "1" }));
        Assert.Equal("http://127.0.0.1:3000/payment/failure", empty.Headers.Location!.ToString());
    }

    [Fact]
    public async Task Cancel_RecordsTheAnswerAndRedirectsToFailure()
    {
        var (gatewayOrderId, first, _) = await InitiateAsync();
        var cancelled = await PostAnswerAsync("/api/Payment/cancel", $"order_id={gatewayOrderId}&tracking_id=33&order_status=Aborted");
        Assert.StartsWith("http://127.0.0.1:3000/payment/failure?error=PaymentCancelled&orderNumbers=", cancelled.Headers.Location!.ToString());
        Assert.Contains(first.OrderNumber, cancelled.Headers.Location.ToString());
        // The cancel route stores the gateway's Aborted status on the transaction matched by
        // gateway order id.
        Assert.Equal("Aborted", (await app.QueryAsync(db => db.PaymentTransactions.SingleAsync(t => t.CcAvenueOrderId == gatewayOrderId))).PaymentStatus);
    }

    [Fact]
    public async Task StatusAndDetails_FromTheGatewayAndTheDatabase_NeedAToken()
    {
        var (gatewayOrderId, first, _) = await InitiateAsync();
        // Any Doctor token is enough for these routes; it doesn't have to be the paying
        // customer's.
        var client = app.Client("Doctor");

        var status = await Json(await client.GetAsync($"/api/Payment/status/{gatewayOrderId}"));
        // The status comes from the gateway, which here answers Unsuccessful and echoes the order
        // number as order_no.
        Assert.Equal("Unsuccessful", status.GetProperty("status").GetString());
        Assert.Equal(gatewayOrderId, status.GetProperty("details").GetProperty("order_no").GetString());

        var details = (await Json(await client.GetAsync($"/api/Payment/details/{gatewayOrderId}"))).GetProperty("data");
        Assert.Contains(details.GetProperty("orders").EnumerateArray(), o => o.GetProperty("orderNumber").GetString() == first.OrderNumber);
        // An unknown gateway order id is reported with success false in the body.
        Assert.False((await Json(await client.GetAsync("/api/Payment/details/PAY-unknown"))).GetProperty("success").GetBoolean());

        Assert.Equal(HttpStatusCode.Unauthorized, (await app.Client().GetAsync($"/api/Payment/status/{gatewayOrderId}")).StatusCode);
    }

    [Fact]
    public async Task GenerateChecksum_EncryptsTheParametersForTheGatewayForm_NeedsTokenOrderAndAmount()
    {
        var client = app.Client("Doctor", _customer);
        var data = (await Json(await client.PostAsJsonAsync("/api/Payment/generate-checksum", new { orderId = "ORD-7", amount = 250.5m, billingName = "Dr. Pay" }))).GetProperty("data");
        var plain = CcAvenueCrypto.Decrypt(data.GetProperty("checksum").GetString()!, WorkingKey);
        // 250.5 is written as 250.50, and the billing name is carried into the encrypted string.
        Assert.Contains("order_id=ORD-7&amount=250.50", plain);
        Assert.Contains("billing_name=Dr. Pay", plain);
        Assert.Equal("http://127.0.0.1:5090/transaction/transaction.do?command=initiateTransaction", data.GetProperty("redirectUrl").GetProperty("action").GetString());

        Assert.Equal(HttpStatusCode.Unauthorized, (await app.Client().PostAsJsonAsync("/api/Payment/generate-checksum", new { orderId = "ORD-7", amount = 5 })).StatusCode);
        // An empty order id and a zero amount are each refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/Payment/generate-checksum", new { orderId = "", amount = 5 })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/Payment/generate-checksum", new { orderId = "ORD-7", amount = 0 })).StatusCode);
    }

    [Fact]
    public async Task Refund_AsksTheGateway_AdminsOnly()
    {
        var refund = new { orderId = "PAY1", trackingId = "3102", amount = 10m, refundReason = "Damaged" };
        // The gateway answers that the order isn't paid and names tracking id 3102, and the
        // endpoint passes that back with success false.
        var answer = await Json(await app.Client("Admin").PostAsJsonAsync("/api/Payment/refund", refund));
        Assert.False(answer.GetProperty("success").GetBoolean());
        Assert.Equal("Order 3102 is not paid", answer.GetProperty("message").GetString());
        // A SalesExecutive token is forbidden, because refunds are for Admins.
        Assert.Equal(HttpStatusCode.Forbidden, (await app.Client("SalesExecutive").PostAsJsonAsync("/api/Payment/refund", refund)).StatusCode);
    }

    [Fact]
    public async Task SyncStatus_UpdatesPendingTransactionsFromTheGateway()
    {
        var (gatewayOrderId, _, _) = await InitiateAsync();
        var answer = await Json(await app.Client("Admin").PostAsync("/api/Payment/sync-status", null));
        // The count may exceed one, because pending transactions left by other tests share the
        // database.
        Assert.True(answer.GetProperty("count").GetInt32() >= 1);
        Assert.Equal("Unsuccessful", (await app.QueryAsync(db => db.PaymentTransactions.SingleAsync(t => t.CcAvenueOrderId == gatewayOrderId))).PaymentStatus);
    }
}
