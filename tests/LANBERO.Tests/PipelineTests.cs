/*
 * Checks behaviour around requests rather than any one use case. Validation runs before the
 * handler and its failures come back as ValidationException. An unhandled error is logged with the
 * request's name and rethrown. GetNextPaymentDate picks the next renewal date for a day and cycle.
 */
using LANBERO.Application.Web.Common.Extensions;
using LANBERO.Application.Web.UseCases.Plans.Fetch;
using LANBERO.Application.Web.UseCases.Users.Signup;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.Enums;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Tests;

public class PipelineTests
{
    [Fact]
    public async Task AnInvalidRequest_IsRefusedWithItsMessagesBeforeItsHandlerRuns()
    {
        using var app = new TestApp();

        var refused = await Assert.ThrowsAsync<ValidationException>(() =>
            app.Send(new UserSignup { FirstName = "", LastName = "Lee", Email = "ann@example.com", Password = "Secret1!" }));
        // Errors are keyed by property name, and the message spells the name as separate words.
        Assert.Equal(["'First Name' must not be empty."], refused.Errors["FirstName"]);
        // No user row means the signup handler never ran.
        Assert.Equal(0, app.Db(c => c.Set<User>().Count()));

        var paging = await Assert.ThrowsAsync<ValidationException>(() => app.Send(new GetPlansQuery { PageNumber = 0 }));
        Assert.Equal("PageNumber at least greater than or equal to 1.", paging.Message);
    }

    [Fact]
    public async Task AnUnhandledException_IsLoggedAndRethrown()
    {
        using var app = new TestApp();

        // ThrowsAsync<Exception> matches the exact type, so the unknown organisation must surface
        // as a plain Exception, not a subclass.
        var thrown = await Assert.ThrowsAsync<Exception>(() => app.Send(new GetPaymentSummaryQuery { OrgId = Guid.NewGuid(), SessionId = Guid.NewGuid() }));

        Assert.Contains(app.Logs, log => log.Contains(nameof(GetPaymentSummaryQuery)) && log.Contains(thrown.Message));
    }

    [Theory]
    [InlineData("2024-03-20", 15, BillingCycle.Monthly, "2024-04-15")]
    [InlineData("2024-03-10", 15, BillingCycle.Monthly, "2024-03-15")]
    [InlineData("2024-03-15", 15, BillingCycle.Monthly, "2024-04-15")]
    [InlineData("2024-01-31", 31, BillingCycle.Monthly, "2024-02-29")]
    [InlineData("2024-03-20", 15, BillingCycle.Annually, "2025-04-15")]
    [InlineData("2026-12-13", 13, BillingCycle.Annually, "2027-12-13")]
    public void GetNextPaymentDate_RollsToTheRenewalDayAndClampsToTheMonth(string start, int day, BillingCycle cycle, string expected)
    {
        // The 10:00 UTC start time is dropped, since each result equals midnight of the expected
        // day. The monthly rows cover a start after the renewal day (next month), before it (same
        // month) and on it (next month). They also cover day 31 clamped to the 29th of a leap
        // February. Day 32 is out of range for either cycle.
        var next = DateTimeOffset.Parse(start + "T10:00:00Z").GetNextPaymentDate(day, cycle);
        Assert.Equal(DateTime.Parse(expected), next.DateTime);
        Assert.Throws<ArgumentOutOfRangeException>(() => DateTimeOffset.UtcNow.GetNextPaymentDate(32, cycle));
    }
}
