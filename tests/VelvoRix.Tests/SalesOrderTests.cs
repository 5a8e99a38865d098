/*
 * Tests the sales-order API a sales executive uses: picking approved doctors and active products,
 * sending and verifying a per-customer OTP, placing an order as a multipart form with a JSON item
 * list and an optional proof file, reading the order back and changing item quantities. Each
 * instance has a fresh sales executive and two products with new ids, which the tests that need
 * them insert first. The totals in the assertions follow from the item list that Items builds.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;
using static VelvoRix.Tests.AppFixture;

namespace VelvoRix.Tests;

[Collection("app")]
public class SalesOrderTests(AppFixture app)
{
    private readonly Guid _salesExecutiveId = Guid.NewGuid();
    private HttpClient SalesExecutive => app.Client("SalesExecutive", _salesExecutiveId);
    /// <summary>
    /// The ids are new for each test instance, so each test that inserts these products adds its
    /// own rows.
    /// </summary>
    private readonly Product _tablet = new() { ProductId = Guid.NewGuid(), ProductName = "Paracetamol 500", Price = 32.5m, StockQuantity = 120 };
    private readonly Product _syrup = new() { ProductId = Guid.NewGuid(), ProductName = "Amoxicillin 250", Price = 85m, StockQuantity = 40 };

    /// <summary>
    /// Ten tablets at 32.5 make 325, and two syrups at 85 less 10 percent are 76.5 each, 153, so a
    /// placed order totals 478; the totalPrice fields stay fixed when tablets changes.
    /// </summary>
    private string Items(int tablets = 10) =>
        $"[{{\"productId\":\"{_tablet.ProductId}\",\"productName\":\"Paracetamol 500\",\"quantity\":{tablets},\"price\":32.5,\"totalPrice\":325}}," +
        $"{{\"productId\":\"{_syrup.ProductId}\",\"productName\":\"Amoxicillin 250\",\"quantity\":2,\"price\":85,\"totalPrice\":153,\"discountPercentage\":10,\"discountedPrice\":76.5}}]";

    private async Task<HttpResponseMessage> PlaceAsync(Guid doctor, string items, byte[]? proof = null)
    {
        // orderItems goes as one text field that holds the JSON array.
        var form = new MultipartFormDataContent { { new StringContent(doctor.ToString()), "customerId" }, { new StringContent(items), "orderItems" } };
        if (proof != null)
        {
            form.Add(new ByteArrayContent(proof), "proofFile", "proof.jpg");
        }
        // The order is placed as this test's sales executive, who becomes placedBy.
        return await SalesExecutive.PostAsync("/api/SalesOrder/place-order", form);
    }

    [Fact]
    public async Task ApprovedDoctors_OnlyHisApprovedDoctors_OtherRolesForbidden()
    {
        var approved = await NewCustomerAsync(SalesExecutive);
        await NewCustomerAsync(SalesExecutive);
        // Only the first customer is approved, by a Manager; the second stays pending and must not
        // be listed.
        await app.Client("Manager").PostAsJsonAsync("/api/Customer/approve", new { userId = approved });

        var doctors = (await Json(await SalesExecutive.GetAsync("/api/SalesOrder/approved-doctors"))).GetProperty("data").EnumerateArray().Select(d => d.GetProperty("userId").GetGuid());
        Assert.Equal(new[] { approved }, doctors);
        Assert.Equal(HttpStatusCode.Forbidden, (await app.Client("Doctor").GetAsync("/api/SalesOrder/approved-doctors")).StatusCode);
    }

    [Fact]
    public async Task Products_ActiveOnesWithTheirStock()
    {
        var retired = new Product { ProductId = Guid.NewGuid(), ProductName = "Retired", Price = 1, IsActive = false };
        await app.AddAsync(_tablet, _syrup, retired);
        var products = (await Json(await SalesExecutive.GetAsync("/api/SalesOrder/products"))).GetProperty("data").EnumerateArray().ToList();
        // The stock stored on the product is reported as it is, and an inactive product is left
        // out.
        Assert.Equal(120, products.Single(p => p.GetProperty("productId").GetGuid() == _tablet.ProductId).GetProperty("stockQuantity").GetInt32());
        Assert.DoesNotContain(products, p => p.GetProperty("productId").GetGuid() == retired.ProductId);
    }

    [Fact]
    public async Task Otp_IsSentThenAcceptedOnce_WrongOrExpiredRefused()
    {
        var doctor = await NewCustomerAsync(SalesExecutive);
        var sent = await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/send-otp", new { customerId = doctor });
        Assert.Equal(HttpStatusCode.OK, sent.StatusCode);
        // Sending to an unknown customer is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/send-otp", new { customerId = Guid.NewGuid() })).StatusCode);

        // The code is read straight from the user row and must be six digits.
        var otp = (await app.QueryAsync(db => db.Users.SingleAsync(u => u.UserId == doctor))).OrderOtp;
        Assert.Matches("^[0-9]{6}$", otp);
        // This picks a wrong code that can't equal the real one.
        var wrong = otp == "111111" ? "222222" : "111111";
        Assert.Equal(HttpStatusCode.BadRequest, (await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/verify-otp", new { customerId = doctor, otp = wrong })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/verify-otp", new { customerId = doctor, otp })).StatusCode);
        // A code that was already accepted is refused the second time.
        Assert.Equal(HttpStatusCode.BadRequest, (await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/verify-otp", new { customerId = doctor, otp })).StatusCode);

        await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/send-otp", new { customerId = doctor });
        // QueryAsync is used here to write: a new code is sent, then its expiry is moved a minute
        // into the past and saved.
        var expired = await app.QueryAsync(async db =>
        {
            var user = await db.Users.SingleAsync(u => u.UserId == doctor);
            user.OrderOtpExpiresAt = DateTime.UtcNow.AddMinutes(-1);
            await db.SaveChangesAsync();
            return user.OrderOtp;
        });
        var late = await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/verify-otp", new { customerId = doctor, otp = expired });
        // The expired code is refused with its own message.
        Assert.Equal("OTP has expired", (await Json(late)).GetProperty("message").GetString());
    }

    [Fact]
    public async Task PlaceOrder_StoresOrderItemsAndProof_BadItemsRefused()
    {
        await app.AddAsync(_tablet, _syrup);
        var doctor = await NewCustomerAsync(SalesExecutive);
        var order = (await Json(await PlaceAsync(doctor, Items(), Encoding.UTF8.GetBytes("proof")))).GetProperty("data");
        // The order is 478 both in total and owed, with payment and approval both Pending.
        Assert.Equal((478m, 478m, "Pending", "Pending"), (order.GetProperty("totalAmount").GetDecimal(), order.GetProperty("pendingAmount").GetDecimal(), order.GetProperty("paymentStatus").GetString(), order.GetProperty("approvalStatus").GetString()));
        Assert.Equal(_salesExecutiveId, order.GetProperty("placedBy").GetGuid());
        // The returned path points at the saved proof file, whose content is the bytes that were
        // sent.
        Assert.Equal("proof", File.ReadAllText(order.GetProperty("proofFilePath").GetString()!));
        Assert.Equal(2, await app.QueryAsync(db => db.OrderItems.CountAsync(i => i.OrderId == order.GetProperty("orderId").GetGuid())));

        // Zero tablets are refused, and so is an item whose product id matches no stored product.
        Assert.Equal(HttpStatusCode.BadRequest, (await PlaceAsync(doctor, Items(tablets: 0))).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await PlaceAsync(doctor, Items().Replace(_syrup.ProductId.ToString(), Guid.NewGuid().ToString()))).StatusCode);
    }

    [Fact]
    public async Task OrderDetails_OnlyForTheSalesExecutiveWhoPlacedIt()
    {
        await app.AddAsync(_tablet, _syrup);
        var orderId = (await Json(await PlaceAsync(await NewCustomerAsync(SalesExecutive), Items()))).GetProperty("data").GetProperty("orderId").GetGuid();

        var details = (await Json(await SalesExecutive.GetAsync($"/api/SalesOrder/order/{orderId}"))).GetProperty("data");
        Assert.Equal(2, details.GetProperty("items").GetArrayLength());
        // Another sales executive gets 404, the same as for an unknown order id.
        Assert.Equal(HttpStatusCode.NotFound, (await app.Client("SalesExecutive").GetAsync($"/api/SalesOrder/order/{orderId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await SalesExecutive.GetAsync($"/api/SalesOrder/order/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task UpdateQuantities_RecomputesTotals_UnknownItemNotFound()
    {
        await app.AddAsync(_tablet, _syrup);
        var order = (await Json(await PlaceAsync(await NewCustomerAsync(SalesExecutive), Items()))).GetProperty("data");
        var orderId = order.GetProperty("orderId").GetGuid();
        // The first returned item is taken to be the tablet line, in the order the items were
        // sent.
        var tabletItem = order.GetProperty("items")[0].GetProperty("orderItemId").GetGuid();

        var updated = await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/update-quantities", new { orderId, items = new[] { new { orderItemId = tabletItem, quantity = 4 } } });
        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        var stored = await app.QueryAsync(db => db.Orders.SingleAsync(o => o.OrderId == orderId));
        // Four tablets make 130, plus the unchanged 153 for the syrup, so the total and the
        // pending amount both become 283.
        Assert.Equal((283m, 283m), (stored.TotalAmount, stored.PendingAmount));

        var unknown = await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/update-quantities", new { orderId, items = new[] { new { orderItemId = Guid.NewGuid(), quantity = 4 } } });
        // An item id that is not in the order gives 404, while a zero quantity gives 400.
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        var zero = await SalesExecutive.PostAsJsonAsync("/api/SalesOrder/update-quantities", new { orderId, items = new[] { new { orderItemId = tabletItem, quantity = 0 } } });
        Assert.Equal(HttpStatusCode.BadRequest, zero.StatusCode);
    }
}
