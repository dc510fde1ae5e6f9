using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.Common.Extensions;

public static class DateExtensions
{
    public static DateTimeOffset GetNextPaymentDate(this DateTimeOffset startDate, int renewalDay,
        BillingCycle cycle,
        bool includeStartDate = false)
    {
        // Days outside 1 to 31 are rejected before any date arithmetic.
        if (renewalDay is < 1 or > 31)
            throw new ArgumentOutOfRangeException(
                nameof(renewalDay),
                "Renewal day must be between 1 and 31");

        // By default the day after startDate is the earliest candidate of a monthly cycle, so a
        // start on the renewal day itself moves to the following month. An annual cycle's twelve
        // months below already move it to the following year.
        if (!includeStartDate && cycle != BillingCycle.Annually)
        {
            startDate = startDate.AddDays(1);
        }

        // A start past the renewal day rolls into the next month: start 20 March with renewal day
        // 15 gives 15 April.
        if (startDate.Day > renewalDay)
        {
            startDate = startDate.AddMonths(1);
        }

        switch (cycle)
        {
            // Annual cycles add twelve months on top of the monthly roll; other cycles keep the
            // month found above.
            case BillingCycle.Annually:
                startDate = startDate.AddMonths(12);
                break;
        }

        // The day is clamped to the month's length, so renewal day 31 in February 2024 gives the
        // 29th. Only year and month are taken from startDate, so time of day is dropped and the
        // offset comes from the implicit DateTime conversion.
        return new DateTime(startDate.Year, startDate.Month, Math.Min(renewalDay, DateTime.DaysInMonth(startDate.Year, startDate.Month))); 
    }
}
