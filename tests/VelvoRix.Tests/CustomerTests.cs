/*
 * Drives the customer API end to end: creation and validation, update, base64 and multipart
 * documents, deletion, the list routes with their order figures, the approval flow with its CSV
 * export, mobile checks and a sales executive's doctors. Each test makes its own customers through
 * NewCustomerAsync, using random mobiles and fresh ids, because every class in the collection
 * shares the database. Results are checked either in the JSON envelope's data or directly in the
 * Users table.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using Microsoft.EntityFrameworkCore;
using DorveLia_Models.Entities;
using static VelvoRix.Tests.AppFixture;

namespace VelvoRix.Tests;

[Collection("app")]
public class CustomerTests(AppFixture app)
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own sales executive id and
    /// sees only the customers it created under that id.
    /// </summary>
    private readonly Guid _salesExecutiveId = Guid.NewGuid();
    /// <summary>
    /// Every access builds a new client and fetches a new token for the same id.
    /// </summary>
    private HttpClient SalesExecutive => app.Client("SalesExecutive", _salesExecutiveId);
    private HttpClient Admin => app.Client("Admin");

    private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    [Fact]
    public async Task Create_StoresPendingCustomerWithCreator_RefusesDuplicateAndInvalid()
    {
        var client = SalesExecutive;
        var userId = await NewCustomerAsync(client);
        // The same client that created the customer reads it back, and createdBy must be the id
        // inside its token.
        var stored = (await Json(await client.GetAsync($"/api/Customer/{userId}"))).GetProperty("data");
        Assert.Equal("Pending", stored.GetProperty("approvalStatus").GetString());
        Assert.Equal(_salesExecutiveId, stored.GetProperty("createdBy").GetGuid());

        // Reusing the stored mobile number with otherwise valid fields must be refused as a
        // duplicate.
        var duplicate = await client.PostAsJsonAsync("/api/Customer", new { fullName = "Copy", mobileNumber = stored.GetProperty("mobileNumber").GetString(), userRole = "Doctor" });
        Assert.Equal(HttpStatusCode.BadRequest, duplicate.StatusCode);

        // Three fields fail, an empty name, a two-digit mobile and an email without an at sign,
        // hence three entries in errors.
        var invalid = await client.PostAsJsonAsync("/api/Customer", new { fullName = "", mobileNumber = "12", email = "x", userRole = "Doctor" });
        var body = await Json(invalid);
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Equal("Validation failed", body.GetProperty("message").GetString());
        Assert.Equal(3, body.GetProperty("errors").GetArrayLength());
    }

    [Fact]
    public async Task Update_ChangesStoredCustomer_UnknownIsNotFound()
    {
        var client = Admin;
        var userId = await NewCustomerAsync(client);
        var mobile = NewMobile();
        var updated = await client.PostAsJsonAsync("/api/Customer/updatecustomer", new { userId, fullName = "Dr. Renamed", mobileNumber = mobile, userRole = "Doctor", gstNumber = "27ABCDE1234F1Z5" });
        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        var user = await app.QueryAsync(db => db.Users.SingleAsync(u => u.UserId == userId));
        Assert.Equal(("Dr. Renamed", mobile, "27ABCDE1234F1Z5"), (user.FullName, user.MobileNumber, user.GstNumber));

        // A random id with otherwise valid fields keeps this on the not-found path rather than
        // validation.
        var unknown = await client.PostAsJsonAsync("/api/Customer/updatecustomer", new { userId = Guid.NewGuid(), fullName = "X", mobileNumber = NewMobile(), userRole = "Doctor" });
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Documents_FromBase64AndForm_AreStoredAndReadBack()
    {
        var client = Admin;
        var userId = await NewCustomerAsync(client);
        // Three uploads reach the same customer: a PUT with two documents, a POST with the drug
        // licence, then a multipart form that sends the drug licence again.
        var put = await client.PutAsJsonAsync("/api/Customer/documents", new { userId, doctorRegistrationCertificateBase64 = Base64("certificate"), gstCertificateFileBase64 = Base64("gst") });
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);
        var post = await client.PostAsJsonAsync("/api/Customer/documents", new { userId, drugLicenseFileBase64 = Base64("licence v1") });
        Assert.Equal(HttpStatusCode.OK, post.StatusCode);

        var form = new MultipartFormDataContent { { new StringContent(userId.ToString()), "userId" }, { new ByteArrayContent(Encoding.UTF8.GetBytes("licence v2")), "drugLicenseFile", "licence.pdf" } };
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/Customer/documents/form", form)).StatusCode);

        var details = (await Json(await client.GetAsync($"/api/Customer/{userId}/details"))).GetProperty("data");
        Assert.Equal(Base64("certificate"), details.GetProperty("doctorRegistrationCertificateBase64").GetString());
        Assert.Equal(Base64("gst"), details.GetProperty("gstCertificateFileBase64").GetString());
        // The later multipart upload replaces the licence from the JSON POST, so the details show
        // the second version's content.
        Assert.Equal(Base64("licence v2"), details.GetProperty("drugLicenseFileBase64").GetString());
        // A document that was never uploaded is present in the details with a null value.
        Assert.Null(details.GetProperty("addressProofFileBase64").GetString());

        // The customer is known here, so the invalid base64 text alone gives 400; the next call
        // has valid base64 but an unknown id and gives 404.
        var bad = await client.PutAsJsonAsync("/api/Customer/documents", new { userId, addressProofFileBase64 = "not base64!" });
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        var unknown = await client.PutAsJsonAsync("/api/Customer/documents", new { userId = Guid.NewGuid(), addressProofFileBase64 = Base64("x") });
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Delete_RemovesCustomerFromEveryRoute()
    {
        var client = Admin;
        var userId = await NewCustomerAsync(client);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/Customer/{userId}")).StatusCode);
        // After deletion, the summary, the details and a second delete all answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Customer/{userId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Customer/{userId}/details")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/Customer/{userId}")).StatusCode);
    }

    [Fact]
    public async Task Lists_AllByRoleAndByType_CarryOrderFigures()
    {
        var client = Admin;
        // A random suffix gives this test its own customer type.
        var type = "Type" + Guid.NewGuid().ToString("N")[..6];
        var userId = await NewCustomerAsync(client, role: "Pharmacy", type: type);
        // These orders go straight into the database, one of 100 still owed and one of 50 already
        // paid, so each list should show 2 orders, 150 in total and 100 pending.
        await app.AddAsync(
            new Order { OrderId = Guid.NewGuid(), OrderNumber = Guid.NewGuid().ToString(), UserId = userId, TotalAmount = 100, PendingAmount = 100 },
            new Order { OrderId = Guid.NewGuid(), OrderNumber = Guid.NewGuid().ToString(), UserId = userId, TotalAmount = 50, PendingAmount = 0, PaymentStatus = "Paid" });

        // The same figures must appear whether the customer is listed among all customers, by role
        // or by type.
        foreach (var route in new[] { "/api/Customer", "/api/Customer/role/Pharmacy", $"/api/Customer/type/{type}" })
        {
            var customer = (await Json(await client.GetAsync(route))).GetProperty("data").EnumerateArray().Single(c => c.GetProperty("userId").GetGuid() == userId);
            Assert.Equal((2, 150m, 100m), (customer.GetProperty("totalOrders").GetInt32(), customer.GetProperty("totalOrderAmount").GetDecimal(), customer.GetProperty("pendingAmount").GetDecimal()));
        }
        // A Pharmacy customer must not appear in the Doctor role list.
        var doctors = (await Json(await client.GetAsync("/api/Customer/role/Doctor"))).GetProperty("data");
        Assert.DoesNotContain(doctors.EnumerateArray(), c => c.GetProperty("userId").GetGuid() == userId);
    }

    [Fact]
    public async Task PendingApprovals_SalesExecutiveSeesOnlyHisOwn()
    {
        var mine = await NewCustomerAsync(SalesExecutive);
        var others = await NewCustomerAsync(Admin);

        // The sales executive's list must hold exactly his one customer and not the one the Admin
        // created.
        var seen = (await Json(await SalesExecutive.GetAsync("/api/Customer/pending-approvals"))).GetProperty("data").EnumerateArray().Select(c => c.GetProperty("userId").GetGuid()).ToList();
        Assert.Equal(new[] { mine }, seen);
        // A Manager's list holds both, among pending customers left by other tests.
        var all = (await Json(await app.Client("Manager").GetAsync("/api/Customer/pending-approvals"))).GetProperty("data").EnumerateArray().Select(c => c.GetProperty("userId").GetGuid()).ToList();
        Assert.Contains(mine, all);
        Assert.Contains(others, all);
    }

    [Fact]
    public async Task Approve_RecordsApproverAndUploadsCsvToFtp()
    {
        var approverId = Guid.NewGuid();
        var client = app.Client("Manager", approverId);
        var userId = await NewCustomerAsync(client);
        // The exported file is looked for under FTP_ROOT when that is set, otherwise under a
        // default folder, in a Customer subfolder, named after the customer id.
        var csvPath = Path.Combine(Environment.GetEnvironmentVariable("FTP_ROOT") ?? "/tmp/velvorix-ftp", "Customer", $"Customer_{userId}.csv");

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/Customer/approve", new { userId })).StatusCode);
        var user = await app.QueryAsync(db => db.Users.SingleAsync(u => u.UserId == userId));
        Assert.Equal(("Approved", approverId), (user.ApprovalStatus, user.ApprovedBy));
        // The first line is a header, so index 1 is the customer's row; after splitting on '|',
        // column 0 is the id, 2 is the billing city and 18 is the company name.
        var row = File.ReadAllLines(csvPath)[1].Split('|');
        // The company name was sent as Care | Clinic and comes back with the pipe turned into a
        // dash, which keeps the pipe-split columns aligned.
        Assert.Equal((userId.ToString(), "Pune", "Care - Clinic"), (row[0], row[2], row[18]));

        // Approving a customer who is already approved is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/Customer/approve", new { userId })).StatusCode);
    }

    [Fact]
    public async Task Reject_RecordsReason_AndNeedsOne()
    {
        var client = Admin;
        var userId = await NewCustomerAsync(client);
        // Rejecting without a reason gives 400, and the same call with a reason succeeds and
        // stores it.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/Customer/reject", new { userId })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/Customer/reject", new { userId, reason = "Licence expired" })).StatusCode);
        var user = await app.QueryAsync(db => db.Users.SingleAsync(u => u.UserId == userId));
        Assert.Equal(("Rejected", "Licence expired"), (user.ApprovalStatus, user.RejectionReason));
    }

    [Fact]
    public async Task CheckMobile_TellsTakenFromFree()
    {
        var client = Admin;
        var userId = await NewCustomerAsync(client);
        var mobile = (await app.QueryAsync(db => db.Users.SingleAsync(u => u.UserId == userId))).MobileNumber;
        Assert.True((await Json(await client.GetAsync($"/api/Customer/check-mobile/{mobile}"))).GetProperty("data").GetProperty("exists").GetBoolean());
        // NewMobile numbers always start with 9, so this number, which starts with 5, can't belong
        // to a customer made by the fixture and must read as available.
        Assert.True((await Json(await client.GetAsync("/api/Customer/check-mobile/5000000000"))).GetProperty("data").GetProperty("available").GetBoolean());
    }

    [Fact]
    public async Task Doctors_OfTheSalesExecutive_FromTokenAndById()
    {
        var doctor = await NewCustomerAsync(SalesExecutive);
        // A Pharmacy customer of type DML under the same sales executive must not count as one of
        // his doctors.
        await NewCustomerAsync(SalesExecutive, role: "Pharmacy", type: "DML");

        // my-doctors takes the sales executive from the token, and by-sales-executive takes it
        // from the route when called as an Admin; both must return only the one doctor.
        foreach (var response in new[] { await SalesExecutive.GetAsync("/api/Customer/my-doctors"), await Admin.GetAsync($"/api/Customer/by-sales-executive/{_salesExecutiveId}") })
        {
            var ids = (await Json(response)).GetProperty("data").EnumerateArray().Select(c => c.GetProperty("userId").GetGuid());
            Assert.Equal(new[] { doctor }, ids);
        }
    }
}
