/*
 * Tests the sales-executive views: a dashboard of his customers and their orders with an optional
 * date range, creating customers assigned to a given sales executive, the cities of his customers
 * in a state, the DML and CML pharmacy list, and a doctor's shipping addresses with ownership
 * checks. Each test works under a fresh sales executive id, so the counts reflect only the
 * customers it created.
 */
using System.Net;
using System.Net.Http.Json;
using DorveLia_Models.Entities;
using static VelvoRix.Tests.AppFixture;

namespace VelvoRix.Tests;

[Collection("app")]
public class SalesCustomerTests(AppFixture app)
{
    private readonly Guid _salesExecutiveId = Guid.NewGuid();
    private HttpClient SalesExecutive => app.Client("SalesExecutive", _salesExecutiveId);

    [Fact]
    public async Task Dashboard_CountsHisCustomersAndOrdersWithinTheRange()
    {
        var customer = await NewCustomerAsync(SalesExecutive);
        await NewCustomerAsync(SalesExecutive);
        // A customer made under a different, random sales executive must not be counted.
        await NewCustomerAsync(app.Client("SalesExecutive"));
        // There are two orders on different days, 200 still owed and 80 paid, so the full
        // dashboard shows 2 customers, 2 orders, 280 in total and 1 paid order.
        await app.AddAsync(
            new Order { OrderId = Guid.NewGuid(), OrderNumber = Guid.NewGuid().ToString(), UserId = customer, TotalAmount = 200, PendingAmount = 200, CreatedAt = new DateTime(2026, 3, 10) },
            new Order { OrderId = Guid.NewGuid(), OrderNumber = Guid.NewGuid().ToString(), UserId = customer, TotalAmount = 80, PaymentStatus = "Paid", CreatedAt = new DateTime(2026, 5, 1) });

        var all = (await Json(await SalesExecutive.GetAsync("/api/SalesCustomer/dashboard"))).GetProperty("data");
        Assert.Equal((2, 2, 280m, 1), (all.GetProperty("totalCustomers").GetInt32(), all.GetProperty("totalOrders").GetInt32(), all.GetProperty("totalOrderAmount").GetDecimal(), all.GetProperty("paidOrders").GetInt32()));

        // A range that ends on the first order's own day still includes that order, giving 1 order
        // with 200 pending; the later paid order falls outside.
        var march = (await Json(await SalesExecutive.GetAsync("/api/SalesCustomer/dashboard?orderDateStart=2026-03-01&orderDateEnd=2026-03-10"))).GetProperty("data");
        Assert.Equal((1, 200m), (march.GetProperty("totalOrders").GetInt32(), march.GetProperty("pendingAmount").GetDecimal()));

        // A start date after the end date is refused.
        var reversed = await SalesExecutive.GetAsync("/api/SalesCustomer/dashboard?orderDateStart=2026-04-01&orderDateEnd=2026-03-01");
        Assert.Equal(HttpStatusCode.BadRequest, reversed.StatusCode);
    }

    [Fact]
    public async Task CreateSalesCustomer_AssignsToTheSalesExecutive_RefusesDuplicate()
    {
        var dto = new { salesExecutiveId = _salesExecutiveId, fullName = "Sharma Pharma", mobileNumber = NewMobile(), userRole = "Doctor", customerType = "Doctor", billingCity = "Nashik", billingState = "Maharashtra" };
        // This is posted without a bearer token; the sales executive comes from the body and is
        // stored as createdBy.
        var created = await app.Client().PostAsJsonAsync("/api/SalesCustomer", dto);
        Assert.Equal(_salesExecutiveId, (await Json(created)).GetProperty("data").GetProperty("createdBy").GetGuid());

        // Posting the same body again reuses the mobile number and is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client().PostAsJsonAsync("/api/SalesCustomer", dto)).StatusCode);
    }

    [Fact]
    public async Task Cities_OfHisCustomersInTheState_OnlyForSalesExecutives()
    {
        await NewCustomerAsync(SalesExecutive, city: "Pune");
        await NewCustomerAsync(SalesExecutive, city: "Nagpur");
        await NewCustomerAsync(SalesExecutive, city: "Pune");
        await NewCustomerAsync(SalesExecutive, city: "Indore", state: "Madhya Pradesh");

        var cities = (await Json(await SalesExecutive.GetAsync("/api/SalesCustomer/cities?state=Maharashtra"))).GetProperty("data").EnumerateArray().Select(c => c.GetString());
        // Cities come back distinct and sorted, with Pune listed once, and the city in another
        // state is left out.
        Assert.Equal(new[] { "Nagpur", "Pune" }, cities);
        // An Admin is forbidden, and a request with no state is a bad request.
        Assert.Equal(HttpStatusCode.Forbidden, (await app.Client("Admin").GetAsync("/api/SalesCustomer/cities?state=Maharashtra")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await SalesExecutive.GetAsync("/api/SalesCustomer/cities")).StatusCode);
    }

    [Fact]
    public async Task DmlCmlUsers_FilteredByTypeAndCity_WithTheirCities()
    {
        // A random city keeps this test's users apart from every other customer.
        var city = "City" + Guid.NewGuid().ToString("N")[..6];
        var dml = await NewCustomerAsync(SalesExecutive, role: "Pharmacy", type: "DML", city: city);
        var cml = await NewCustomerAsync(SalesExecutive, role: "Pharmacy", type: "CML", city: city);
        // A third customer in that city keeps the default Doctor type and must not be listed.
        await NewCustomerAsync(SalesExecutive, city: city);
        var client = app.Client("Admin");

        async Task<List<Guid>> Ids(string query) => (await Json(await client.GetAsync("/api/DmlCmlUser" + query))).GetProperty("data").EnumerateArray().Select(u => u.GetProperty("userId").GetGuid()).ToList();
        // Both lists are sorted before comparing, because only membership matters.
        Assert.Equal(new[] { dml, cml }.Order(), (await Ids($"?city={city}")).Order());
        // The lowercase cml filter still matches the CML user.
        Assert.Equal(new[] { cml }, await Ids($"?city={city}&customerType=cml"));
        Assert.Contains(dml, await Ids(""));

        var cities = (await Json(await app.Client().GetAsync("/api/DmlCmlUser/GetCities"))).GetProperty("data").EnumerateArray().Select(c => c.GetString());
        // The city is listed once even though two users are in it, and the route answers without a
        // token.
        Assert.Single(cities, city);
    }

    [Fact]
    public async Task ShippingAddresses_AddListUpdateDelete_OnlyTheDoctorsOwn()
    {
        var doctor = await NewCustomerAsync(SalesExecutive);
        // This is the doctor's own token, because the customer's id is the user id inside it.
        var client = app.Client("Doctor", doctor);
        var route = $"/api/doctor-shipping/addresses/{doctor}";
        var first = (await Json(await client.PostAsJsonAsync(route, new { street = "12 MG Road", city = "Pune", state = "Maharashtra", pincode = "411001" }))).GetProperty("data").GetProperty("addressId").GetGuid();
        await client.PostAsJsonAsync(route, new { street = "5 FC Road", city = "Pune", state = "Maharashtra", pincode = "411004" });
        // An empty street and a two-digit pincode are refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync(route, new { street = "", city = "Pune", state = "Maharashtra", pincode = "41" })).StatusCode);

        var moved = new { addressId = first, street = "14 MG Road", city = "Pune", state = "Maharashtra", pincode = "411001" };
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"/api/doctor-shipping/addresses/update/{doctor}", moved)).StatusCode);
        // with on the anonymous object copies it with a random address id, and the update refuses
        // that with 400 rather than 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync($"/api/doctor-shipping/addresses/update/{doctor}", moved with { addressId = Guid.NewGuid() })).StatusCode);

        // Deleting goes through GET, and an unknown id gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/api/doctor-shipping/addresses/delete/{Guid.NewGuid()}")).StatusCode);
        var streets = (await Json(await client.GetAsync(route))).GetProperty("data").EnumerateArray().Select(a => a.GetProperty("street").GetString()).ToList();
        // The updated first address keeps its place ahead of the second.
        Assert.Equal(new[] { "14 MG Road", "5 FC Road" }, streets);

        // Another doctor is forbidden from listing, adding and updating this doctor's addresses,
        // while deleting one of them answers 400.
        var other = app.Client("Doctor");
        Assert.Equal(HttpStatusCode.Forbidden, (await other.GetAsync(route)).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await other.PostAsJsonAsync(route, new { street = "1 Camp", city = "Pune", state = "Maharashtra", pincode = "411001" })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await other.PostAsJsonAsync($"/api/doctor-shipping/addresses/update/{doctor}", moved)).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await other.GetAsync($"/api/doctor-shipping/addresses/delete/{first}")).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/api/doctor-shipping/addresses/delete/{first}")).StatusCode);
        // After the owner's delete, one address remains.
        Assert.Single((await Json(await client.GetAsync(route))).GetProperty("data").EnumerateArray());
    }
}
