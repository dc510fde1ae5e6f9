/*
 * Exercises plan administration through TestApp. It adds a Pro plan next to the seeded Free
 * default, updates and pages plans, and stores feature values for a plan and reads them back
 * typed. It also builds the public pricing cards. AddPro fixes the prices and currencies the
 * assertions expect, and UserLimit builds the one feature type used, with id 1.
 */
using LANBERO.Application.Web.UseCases.Plans.Commands;
using LANBERO.Application.Web.UseCases.Plans.Create;
using LANBERO.Application.Web.UseCases.Plans.Fetch;
using LANBERO.Application.Web.UseCases.Plans.Queries;
using LANBERO.Application.Web.UseCases.Pricing.Fetch;
using LANBERO.GenericDomain.Entities;
using LANBERO.Shared.DTOs.Plans;
using LANBERO.Shared.Enums;
using ValidationException = LANBERO.Application.Common.Exceptions.ValidationException;

namespace LANBERO.Tests;

public class PlanTests
{
    /// <summary>
    /// The lower-case "usd" comes back as "USD", while the yearly currency is kept as sent.
    /// </summary>
    private static Task<PlanDTO> AddPro(TestApp app) =>
        app.Send(new AddPlanCommand { PlanName = "Pro", PlanDescription = "For teams", MonthlyCharge = 10, Currency = "usd", YearlyCharge = 100, YearlyCurrency = "EUR", IsPublic = true });

    private static FeatureType UserLimit(int maxUsers) => new UserLimitFeature(1, "User Limit") { MaxUsers = maxUsers };

    [Fact]
    public async Task Plans_AreAddedUpdatedAndRead_WithTheDefaultPlanApart()
    {
        using var app = new TestApp();
        var pro = await AddPro(app);
        Assert.Equal(("Pro", 10m, "USD", 100m, "EUR", true), (pro.Name, pro.MonthlyPrice, pro.MonthlyCurrency, pro.YearlyPrice, pro.YearlyCurrency, pro.IsPublic));

        pro.Name = "Pro+";
        pro.MonthlyPrice = 12;
        pro.IsPublic = false;
        await app.Send(new UpdatePlanCommand { PlanDTO = pro });
        var read = await app.Send(new GetPlanQuery { PlanId = pro.Id });
        Assert.Equal(("Pro+", 12m, false), (read.Name, read.MonthlyPrice, read.IsPublic));

        Assert.Equal("Free", (await app.Send(new GetDefaultPlan())).Name);
        // Free and Pro make two plans, so a page size of one gives two pages; Pro+ still counts
        // though it is no longer public.
        var plans = await app.Send(new GetPlansQuery { PageSize = 1 });
        Assert.Equal((2, 2), (plans.TotalCount, plans.TotalPages));

        // A fresh id matches no plan, so the update is refused.
        pro.Id = Guid.NewGuid();
        var refused = await Assert.ThrowsAsync<ValidationException>(() => app.Send(new UpdatePlanCommand { PlanDTO = pro }));
        Assert.Equal("Plan does not exist", refused.Message);
    }

    [Fact]
    public async Task StoreFeatures_AddsThenUpdatesValues_AndSwallowsAnUnchangedSave()
    {
        using var app = new TestApp();
        var pro = await AddPro(app);

        await app.Send(new StoreFeatures { PlanId = pro.Id, FeatureTypes = [UserLimit(5)] });
        // Saving the same value a second time leaves one row and throws nothing.
        await app.Send(new StoreFeatures { PlanId = pro.Id, FeatureTypes = [UserLimit(5)] });
        var feature = Assert.Single(app.Db(c => c.Set<PlanFeature>().ToList()));
        // The value is stored as text under the property name.
        Assert.Equal(("MaxUsers", "5"), (feature.FeatureKey, feature.FeatureValue));

        await app.Send(new StoreFeatures { PlanId = pro.Id, FeatureTypes = [UserLimit(8)] });
        // Changing the value updates the existing row, and the feature type itself is stored once.
        Assert.Equal("8", Assert.Single(app.Db(c => c.Set<PlanFeature>().ToList())).FeatureValue);
        Assert.Single(app.Db(c => c.Set<FeatureTypeItem>().ToList()));

        var loaded = Assert.IsType<UserLimitFeature>(await app.Send(new GetPlanFeature { PlanId = pro.Id, FeatureId = 1 }));
        Assert.Equal(8, loaded.MaxUsers);
        var free = (await app.Send(new GetDefaultPlan())).Id;
        // The Free plan has no stored value for feature 1, yet a UserLimitFeature still comes
        // back, with MaxUsers at its default 0.
        Assert.Equal(0, Assert.IsType<UserLimitFeature>(await app.Send(new GetPlanFeature { PlanId = free, FeatureId = 1 })).MaxUsers);
        var all = Assert.Single(await app.Send(new GetPlanFeatures { PlanId = pro.Id }));
        Assert.Equal(8, Assert.IsType<UserLimitFeature>(all).MaxUsers);
        Assert.Equal("8", Assert.Single((await app.Send(new GetPlanQuery { PlanId = pro.Id })).PlanFeatures).FeatureValue);

        // An unknown plan gives a plain Exception, matched here by exact type.
        var unknown = await Assert.ThrowsAsync<Exception>(() => app.Send(new StoreFeatures { PlanId = Guid.NewGuid(), FeatureTypes = [UserLimit(1)] }));
        Assert.Equal("Unknown plan", unknown.Message);
    }

    [Fact]
    public async Task Pricing_ListsPublicPlansWithTheirFeatures()
    {
        using var app = new TestApp();
        var pro = await AddPro(app);
        await app.Send(new StoreFeatures { PlanId = pro.Id, FeatureTypes = [UserLimit(5)] });

        var pricing = await app.Send(new GetPricingQuery { PlanId = pro.Id });
        // Pricing takes its currency from the monthly currency and shows both prices.
        Assert.Equal(("Pro", "USD", 10m, 100m), (pricing.Title, pricing.Currency, pricing.MonthlyPrice, pricing.YearlyPrice));

        var pricings = await app.Send(new GetPricingsQuery());
        // Only the Pro card is listed; the seeded Free plan is not among the cards.
        var card = Assert.Single(pricings.Items);
        Assert.Equal(1, pricings.TotalCount);
        // The feature is described from its value, so MaxUsers 5 gives "Up to 5 users".
        Assert.Equal("Up to 5 users", Assert.Single(card.Features).Description);
        await Assert.ThrowsAsync<LANBERO.Application.Common.Exceptions.NotFoundException>(() => app.Send(new GetPricingQuery { PlanId = Guid.NewGuid() }));
    }
}
