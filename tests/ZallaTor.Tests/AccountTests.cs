/*
 * Drives the portal's account-side pages through bUnit after a sign-in: the dashboard, the
 * unmapped-companies card, the companies page, a company's team and the leads page. Each test
 * signs in, opens a route, acts through Do and then waits with WaitForAssertion, because the pages
 * load their data asynchronously and render after the action returns. Expected counts, names and
 * GUIDs are fixed by the sample data. Figures that depend on today's date are read back through
 * the client services instead of being written into the test. Setting Offline makes server calls
 * fail, and the test then looks for the NoServer danger notification.
 */
using Bunit;
using ZallaTor.Blazor.Services.Interface;

namespace ZallaTor.Tests;

// J6-J10: the dashboard, mapping companies, the company pages, a company's team and the leads page.
public class AccountTests : PortalTest
{
    /// <summary>
    /// Two company ids used in routes. Contoso already has a one-member team. Tailspin starts out
    /// unmapped.
    /// </summary>
    private const string Contoso = "f0000000-0000-0000-0000-000000000001", Tailspin = "f0000000-0000-0000-0000-000000000005";

    /// <summary>
    /// Joins the trimmed text of every cell with single spaces, so a whole row can be compared as
    /// one string. For example, name, email, phone and territory become one line.
    /// </summary>
    private static string Row(AngleSharp.Dom.IElement row) => string.Join(" ", row.QuerySelectorAll("td").Select(x => x.TextContent.Trim()));

    [Fact]
    public async Task J6_Dashboard_ShowsStatisticsAndNewestLeads_DetailShowsActivitiesAndComments()
    {
        await SignIn();
        var app = Open("/launch/dashboard");
        app.WaitForAssertion(() => Assert.Contains("Welcome Paula!", app.Markup));
        // The weekly and monthly figures move with the current date, so they are fetched from the
        // same service the page uses rather than hard-coded.
        var statistics = await Services.GetRequiredService<IAnalyticService>().GetDashboardStatistics();
        // The three big numbers appear in page order. Only the middle one is a fixed 9 that does
        // not come from the statistics.
        app.WaitForAssertion(() => Assert.Equal(
            [$"{statistics.WeeklyLeadsKnownCount}", "9", $"{statistics.CurrentMonthActivitiesKnownCount}"],
            app.FindAll("span.h1").Select(x => x.TextContent)));
        Assert.Contains($"{statistics.WeeklyLeadsLastWeekCount} Lead(s) last week", app.Markup);
        Assert.Contains($"({statistics.LastMonthActivitiesKnownCount} Last Month)", app.Markup);

        // The fifth cell of each row is parsed as a date. The list must hold six rows ordered
        // newest first, which makes Alice the top row.
        var dates = app.FindAll("#world_map tbody tr").Select(x => DateTime.Parse(x.Children[4].TextContent)).ToList();
        Assert.Equal(6, dates.Count);
        Assert.Equal(dates.OrderByDescending(x => x), dates);
        Assert.Equal("Alice", app.Find("#world_map tbody tr td:nth-child(2)").TextContent);

        await Do(() => app.Find("button.btn-primary").ClickAsync(new()));
        // The list must still hold six rows after the primary button is pressed.
        app.WaitForAssertion(() => Assert.Equal(6, app.FindAll("#world_map tbody tr").Count));
        // Opening the first row's detail shows Alice Archer's four activities and her comment.
        await Do(() => app.Find("#world_map tbody tr button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Equal(4, app.FindAll(".webAnalyticGrid tbody tr").Count));
        Assert.All(app.FindAll(".webAnalyticGrid tbody tr"), x => Assert.Contains("Alice Archer", x.TextContent));
        app.WaitForAssertion(() => Assert.Contains("Interested in the X200 line.", app.Find(".msg-context").TextContent));

        // The close button has to remove the activity grid entirely, not just hide its rows.
        await Do(() => app.FindAll("button").Single(x => x.TextContent == "close view").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".webAnalyticGrid")));
    }

    [Fact]
    public async Task J7_UnmappedCompanies_PreselectedFromZip_UpdateMapsAndRemovesIt_NotForManufacturer()
    {
        // This user must not see the unmapped card. The first render is disposed before signing in
        // as the second user, so the second Open starts from a new page.
        await SignIn("maker@zallator.local");
        var app = Open("/launch/dashboard");
        app.WaitForAssertion(() => Assert.Contains("Welcome Mia!", app.Markup));
        app.WaitForAssertion(() => Assert.DoesNotContain("Unmapped Companies", app.Markup));
        await DisposeComponentsAsync();

        await SignIn();
        app = Open("/launch/dashboard");
        app.WaitForAssertion(() => Assert.Contains("Unmapped Companies: 3 records", app.Markup));
        AngleSharp.Dom.IElement Northwind() => app.FindAll(".card-body tbody tr").Single(x => x.TextContent.Contains("Northwind"));
        // Before any choice, Northwind's three selects already hold a market area, a region and a
        // territory.
        app.WaitForAssertion(() => Assert.Equal(
            ["a0000000-0000-0000-0000-000000000001", "b0000000-0000-0000-0000-000000000001", "c0000000-0000-0000-0000-000000000102"],
            Northwind().QuerySelectorAll("select").Select(x => x.GetAttribute("value"))));

        // Pressing the row's button saves that mapping. The card's count drops from three to two
        // and Northwind leaves the list.
        await Do(() => Northwind().QuerySelector("button")!.ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("success: Company profile was successfully mapped!", Notifications));
        app.WaitForAssertion(() => Assert.Contains("Unmapped Companies: 2 records", app.Markup));
        Assert.DoesNotContain("Northwind", app.Find(".card-body tbody").TextContent);
    }

    [Fact]
    public async Task J8_Companies_SearchFilters_EditShowsDetail_MappingIsSaved()
    {
        await SignIn();
        var app = Open("/launch/account");
        // Six companies are listed, three of them marked Unmapped. Search text "fab" narrows the
        // list to Fabrikam alone, and clearing the box brings back all six.
        app.WaitForAssertion(() => Assert.Equal(6, app.FindAll(".col-3 tbody tr").Count));
        Assert.Equal(["Adventure Works", "Northwind Traders", "Tailspin Toys"],
            app.FindAll(".col-3 tbody tr").Where(x => x.TextContent.Contains("Unmapped")).Select(x => x.QuerySelector("span")!.TextContent));
        await Do(() => app.Find(".col-3 input").InputAsync("fab"));
        app.WaitForAssertion(() => Assert.Equal(["Fabrikam Inc"], app.FindAll(".col-3 tbody tr span.text-dark").Select(x => x.TextContent)));
        await Do(() => app.Find(".col-3 input").InputAsync(""));
        app.WaitForAssertion(() => Assert.Equal(6, app.FindAll(".col-3 tbody tr").Count));

        // With the server offline, opening Contoso has to show the failure notification. It must
        // also leave no overlay in the detail column.
        Offline = true;
        Nav.NavigateTo($"launch/account/{Contoso}");
        app.WaitForAssertion(() => Assert.Contains($"danger: {NoServer}", Notifications));
        Assert.Empty(app.FindAll(".col .fluent-overlay"));
        Offline = false;
        Nav.NavigateTo($"launch/account/{Tailspin}");
        app.WaitForAssertion(() => Assert.Equal("Tailspin Toys", app.Find(".col-5 input").GetAttribute("value")));
        app.WaitForAssertion(() => Assert.Contains("Hugo", app.Find(".col .dxbl-grid tbody").TextContent));
        app.WaitForAssertion(() => Assert.NotEmpty(app.FindAll(".webAnalyticGrid tbody tr")));
        // Choosing this market area fills the region select with its region by itself.
        await Do(() => app.FindAll(".col-5 select")[0].ChangeAsync("a0000000-0000-0000-0000-000000000002"));
        app.WaitForAssertion(() => Assert.Equal("b0000000-0000-0000-0000-000000000003", app.FindAll(".col-5 select")[1].GetAttribute("value")));
        string Mapping() => string.Join(",", app.FindAll(".col-5 select").Select(x => x.GetAttribute("value")));
        // When an area has no region, region and territory are left empty and the save button is
        // disabled.
        await Do(() => app.FindAll(".col-5 select")[0].ChangeAsync("a0000000-0000-0000-0000-000000000004")); // North: no region
        app.WaitForAssertion(() => Assert.Equal("a0000000-0000-0000-0000-000000000004,,", Mapping()));
        Assert.Contains("disabled", app.Find(".col-5 button").ClassName);
        await Do(() => app.FindAll(".col-5 select")[0].ChangeAsync("a0000000-0000-0000-0000-000000000002"));
        // Choosing a region fills in its territory the same way. The labelled checkbox then sets
        // the disable-tracking flag before saving.
        await Do(() => app.FindAll(".col-5 select")[1].ChangeAsync("b0000000-0000-0000-0000-000000000004"));
        app.WaitForAssertion(() => Assert.Equal("c0000000-0000-0000-0000-000000000401", app.FindAll(".col-5 select")[2].GetAttribute("value")));
        app.WaitForAssertion(() => Assert.Contains("Disable activity monitoring", app.Find(".col-5 label").TextContent));
        await Do(() => app.Find(".col-5 input[type=checkbox]").ChangeAsync(true));
        await Do(() => app.Find(".col-5 button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("success: Company profile was successfully mapped!", Notifications));

        // The saved mapping is read back through the company service to show that territory and
        // flag reached the server.
        var saved = (await Services.GetRequiredService<ICompanyService>().GetCompanys()).Single(x => x.Id == Guid.Parse(Tailspin));
        Assert.Equal((Guid.Parse("c0000000-0000-0000-0000-000000000401"), true), (saved.TerritoryId!.Value, saved.DisableTracking));
        Assert.DoesNotContain("Unmapped", app.FindAll(".col-3 tbody tr").Single(x => x.TextContent.Contains("Tailspin")).TextContent);
    }

    [Fact]
    public async Task J9_AddUserToCompanyTeam_SearchListsOthers_NoMatchSaysSo()
    {
        await SignIn();
        var app = Open($"/launch/account/{Contoso}");
        // At first, Contoso's team holds only Rita, shown as one joined row.
        app.WaitForAssertion(() => Assert.Equal(["Rita Reyes rsm@zallator.local (555) 234-5678 Northeast"], app.FindAll(".col > div > table tbody tr").Select(Row)));

        await Do(() => app.Find("fluent-search").InputAsync("zzz"));
        app.WaitForAssertion(() => Assert.Contains("No record found", app.Markup));
        // The popup lists only users outside the team, so Ben's address appears and Rita's does
        // not.
        await Do(() => app.Find("fluent-search").InputAsync("ben"));
        app.WaitForAssertion(() => Assert.Contains("bd@zallator.local", app.Find("fluent-popover, fluent-anchored-region").TextContent));
        Assert.DoesNotContain("rsm@zallator.local", app.Find("fluent-popover, fluent-anchored-region").TextContent);

        await Do(() => app.Find("fluent-popover a, fluent-anchored-region a").ClickAsync(new()));
        // Picking the user from the popup appends him after the existing member.
        app.WaitForAssertion(() => Assert.Equal(["Rita Reyes", "Ben Dalton"], app.FindAll(".col > div > table tbody tr td:first-child").Select(x => x.TextContent.Trim())));
        await Task.Delay(600); // adding clears the search box, whose debounce timer runs once more
    }

    [Fact]
    public async Task J10_Leads_SearchFilters_SelectShowsDetailsPeersActivitiesAndComments()
    {
        await SignIn();
        var app = Open("/launch/account/lead");
        // Nine leads are listed. The text "lit" matches only Ivy Irwin.
        app.WaitForAssertion(() => Assert.Equal(9, app.FindAll(".col-md-3 tbody tr").Count));
        await Do(() => app.Find(".col-md-3 input").InputAsync("lit"));
        app.WaitForAssertion(() => Assert.Equal(["Ivy Irwin"], app.FindAll(".col-md-3 tbody tr .text-black").Select(x => x.TextContent)));
        await Do(() => app.Find(".col-md-3 input").InputAsync(""));
        app.WaitForAssertion(() => Assert.Equal(9, app.FindAll(".col-md-3 tbody tr").Count));

        // Selecting Bruno shows his three activities. The first ten fieldset inputs hold company,
        // location and contact fields in that order, and the badge counts the three leads found.
        await Do(() => app.FindAll(".col-md-3 tbody td").Single(x => x.TextContent.Contains("Bruno")).ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll(".webAnalyticGrid tbody tr").Count));
        var values = app.FindAll("fieldset input").Select(x => x.GetAttribute("value")).ToList();
        Assert.Equal(["Contoso Ltd", "United States", "US", "New York", "NY", "New York", "10001", "Bruno", "Banks", "bruno.banks@contoso.example"], values.Take(10));
        app.WaitForAssertion(() => Assert.Equal("3 Leads found", app.Find("span.badge").TextContent));

        // Going through the dashboard and then to the lead route with customer id 1001 loads Alice
        // from the route. Her activities and comment show the same way as on the dashboard detail.
        Nav.NavigateTo("/launch/dashboard");
        Nav.NavigateTo("/launch/account/lead/1001");
        app.WaitForAssertion(() => Assert.Equal("Alice", app.FindAll("fieldset input")[7].GetAttribute("value")));
        app.WaitForAssertion(() => Assert.Equal(4, app.FindAll(".webAnalyticGrid tbody tr").Count));
        app.WaitForAssertion(() => Assert.Contains("Interested in the X200 line.", app.Find(".msg-context").TextContent));
    }
}
