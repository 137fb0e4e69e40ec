/*
 * Drives the report pages and the user-management page through the whole rendered App, signed in
 * as the default power user, and checks what the pages show against what the client services
 * return for the same request. The report test picks days on the calendars, checks the heading and
 * the first grid page, then opens the workbook from the bytes handed to blazor.downloadFile. The
 * user test reads the seeded table, creates users with the server down and up, walks the fields
 * each role shows and the territory list, and edits an existing user. Each save is read back
 * through IUserService, so later steps in a test rest on its earlier saves.
 */
using Bunit;
using ClosedXML.Excel;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Shared;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Tests;

// J15 and J16: the weekly and monthly reports with their workbook, and managing users.
public class ReportAndUserTests : PortalTest
{
    /// <summary>
    /// Weekly report: with no day picked, Prepare leaves the heading empty; once today is picked,
    /// the range runs from the Sunday of this week to today, so on a Thursday it starts four days
    /// earlier.
    /// </summary>
    [Fact]
    public async Task J15_Reports_PrepareShowsRange_DownloadHoldsRows_NothingPickedDoesNothing()
    {
        await SignIn();
        var app = Open("/launch/report/weekly");
        // A function, not a found element, so each click looks up the Prepare button in the markup
        // as it is at that moment.
        var prepare = () => app.FindAll("fluent-button").Single(x => x.TextContent.StartsWith("Prepare"));
        await Do(() => prepare().ClickAsync(new()));
        // The empty heading shows that Prepare with nothing picked built no report.
        Assert.Equal("", app.Find(".bg-dark h5").TextContent);

        var today = DateTime.Today;
        // The Sunday on or before today, the first day of the weekly range; on a Sunday it is
        // today itself.
        var sunday = today.StartOfWeek(DayOfWeek.Sunday);
        // Calendar days are matched by their value attribute in yyyy-MM-dd form.
        await Do(() => app.Find($".fluent-calendar .day[value='{today:yyyy-MM-dd}']").ClickAsync(new()));
        await Do(() => prepare().ClickAsync(new()));
        var heading = $"Weekly activity report between {sunday.ToShortDateString()} and {today.ToShortDateString()}";
        // The report is fetched from the API after the click, so the heading is awaited rather
        // than read at once.
        app.WaitForAssertion(() => Assert.Equal(heading, app.Find(".bg-dark h5").TextContent));
        // The same range asked of IAnalyticService directly gives the rows the page must hold; it
        // must not be empty, or the grid and workbook checks below would pass on nothing.
        var expected = await Services.GetRequiredService<IAnalyticService>().Report(new ReportRequestDto { StartDate = sunday, EndDate = today });
        Assert.NotEmpty(expected);
        // The grid shows at most ten rows on its first page, so 14 report rows give 10 and 6 give
        // 6.
        Assert.Equal(Math.Min(10, expected.Count), app.FindAll(".dxbl-grid tbody tr").Count);

        await Do(() => app.FindAll("fluent-button").Single(x => x.TextContent == "Download Report").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Single(JSInterop.Invocations["blazor.downloadFile"]));
        var download = JSInterop.Invocations["blazor.downloadFile"][0];
        Assert.Equal("Fabrikam Report.xlsx", download.Arguments[0]);
        // The second argument of the download call is the workbook's bytes, opened by ClosedXML
        // from memory.
        using var sheet = new XLWorkbook(new MemoryStream((byte[])download.Arguments[1]!));
        var cells = sheet.Worksheet("Report");
        // Row 1 holds the heading, row 2 the column titles with Date in column A and Email in
        // column H, and data starts at row 3.
        Assert.Equal((heading, "Date", "Email"), (cells.Cell(1, 1).GetString(), cells.Cell(2, 1).GetString(), cells.Cell(2, 8).GetString()));
        // Two rows of heading before the data, so 5 report rows end at row 7.
        Assert.Equal(expected.Count + 2, cells.LastRowUsed()!.RowNumber());
        // Both email lists are sorted first, so the check holds whatever order the sheet puts its
        // rows in.
        Assert.Equal(expected.Select(x => x.Email).Order(), Enumerable.Range(3, expected.Count).Select(r => cells.Cell(r, 8).GetString()).Order());

        Nav.NavigateTo("/launch/dashboard");
        Nav.NavigateTo("/launch/report/monthly");
        // The first day of last month; AddMonths also crosses the year, so in January it gives
        // December of the year before.
        var month = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
        await Do(() => app.Find($".fluent-month .month[value='{month:yyyy-MM}']").ClickAsync(new()));
        await Do(() => prepare().ClickAsync(new()));
        // The month's last day is one month later minus one day, which lands on 28, 29, 30 or 31
        // as the month needs.
        app.WaitForAssertion(() => Assert.Equal(
            $"Monthly activity report between {month.ToShortDateString()} and {month.AddMonths(1).AddDays(-1).ToShortDateString()}", app.Find(".bg-dark h5").TextContent));
        // The first cell of each row must parse to a date in the picked month; Assert.All passes
        // on an empty grid too.
        Assert.All(app.FindAll(".dxbl-grid tbody tr"), x => Assert.Equal(month.Month, DateTime.Parse(x.Children[0].TextContent).Month));
    }

    /// <summary>
    /// Manage Users: the seeded table, a create that fails offline then succeeds, the fields each
    /// role shows, the territory list, a Reseller create and an edit of an existing user.
    /// </summary>
    [Fact]
    public async Task J16_ManageUsers_RoleShowsItsFields_CreateWithTerritory_EditSaves()
    {
        await SignIn();
        var app = Open("/launch/manage-users");
        // Finds the single table row whose text holds the name and returns its trimmed cell texts;
        // Single fails if none or several match.
        string[] Row(string name) => app.FindAll("#datatables-reponsive tbody tr").Single(x => x.TextContent.Contains(name)).QuerySelectorAll("td").Select(x => x.TextContent.Trim()).ToArray();
        app.WaitForAssertion(() => Assert.Equal(6, app.FindAll("#datatables-reponsive tbody tr").Count));
        // The first four cells are name, email, phone formatted from its digits, and market area,
        // which shows as "-" for Paula.
        app.WaitForAssertion(() => Assert.Equal(["Rita Reyes", "rsm@zallator.local", "(555) 234-5678", "Northeast"], Row("Rita")[..4]));
        Assert.Equal(["Ben Dalton", "bd@zallator.local", "(555) 345-6789", "West"], Row("Ben")[..4]);
        Assert.Equal(["Paula Power", "power@zallator.local", "(555) 123-4567", "-"], Row("Paula")[..4]);

        // The form in the right-hand column, found afresh at each use.
        var form = () => app.Find(".col-xl-4");
        string Labels() => string.Join(",", form().QuerySelectorAll("label.form-label").Select(x => x.TextContent.Trim()));
        // Waits until the option with that text is present, since it may appear only after an
        // earlier pick renders, then changes the select to that option's value attribute.
        async Task Pick(int select, string option)
        {
            string? value = null;
            app.WaitForAssertion(() => value = app.FindAll(".col-xl-4 fluent-select")[select].QuerySelectorAll("fluent-option").Single(x => x.TextContent.Trim() == option).GetAttribute("value"));
            await Do(() => app.FindAll(".col-xl-4 fluent-select")[select].ChangeAsync(value));
        }
        // Text of the option marked aria-selected, or an empty string when none is.
        string Shown(int select) => app.FindAll(".col-xl-4 fluent-select")[select].QuerySelector("fluent-option[aria-selected=true]")?.TextContent.Trim() ?? "";
        string Options(int select) => string.Join(",", app.FindAll(".col-xl-4 fluent-select")[select].QuerySelectorAll("fluent-option").Select(x => x.TextContent.Trim()));
        async Task Fill(string first, string last, string email)
        {
            await Do(() => app.Find("#inputFirstName").ChangeAsync(first));
            await Do(() => app.Find("#inputLastName").ChangeAsync(last));
            await Do(() => app.Find("#inputEmail4").ChangeAsync(email));
        }
        // Reads users straight from the API, to check what each save stored.
        var users = Services.GetRequiredService<IUserService>();

        // A new form starts as Admin in East, and Admin shows the Market Area field.
        app.WaitForAssertion(() => Assert.Equal(("Admin", "East"), (Shown(0), Shown(1))));
        Assert.Equal("User Role,Market Area,First name,Last name,Email,Phone Number", Labels());
        await Fill("Ada", "Alder", "ada@zallator.local");
        // With the API unreachable the submit shows the server message; the second, online submit
        // saves.
        Offline = true;
        await Do(() => app.Find(".col-xl-4 form").SubmitAsync(EventArgs.Empty));
        app.WaitForAssertion(() => Assert.Contains(NoServer, app.Markup));
        Offline = false;
        await Do(() => app.Find(".col-xl-4 form").SubmitAsync(EventArgs.Empty));
        // Once created, the form holds the saved user, so its submit button turns to Update
        // Profile.
        app.WaitForAssertion(() => Assert.Equal("Update Profile", app.Find(".col-xl-4 button[type=submit]").TextContent.Trim()));
        var ada = (await users.GetUsers()).Single(x => x.FirstName == "Ada");
        // The saved Admin carries the role and the market area id the form picked by default.
        Assert.Equal(("Admin", "a0000000-0000-0000-0000-000000000001"), (ada.RoleName, ada.MarketAreaId.ToString()));
        // New User empties the form for the next user.
        await Do(() => app.FindAll(".col-xl-4 button").Single(x => x.TextContent == "New User").ClickAsync(new()));

        // BD keeps the Market Area field, MANUFACTURER drops it, and Reseller adds Region and
        // Regional Territories.
        await Pick(0, "BD");
        app.WaitForAssertion(() => Assert.Equal("User Role,Market Area,First name,Last name,Email,Phone Number", Labels()));
        await Pick(0, "MANUFACTURER");
        app.WaitForAssertion(() => Assert.Equal("User Role,First name,Last name,Email,Phone Number", Labels()));
        await Pick(0, "Reseller");
        app.WaitForAssertion(() => Assert.Contains("Region,Regional Territories", Labels()));
        // Reseller in East offers the regions Northeast and Southeast with Northeast picked, and
        // the territories 101 and 102 of that region.
        Assert.Equal(("Northeast,Southeast", "Northeast", "101,102"), (Options(2), Shown(2), Options(3)));
        // Adding territory 101 lists one row per zip range, so it gives two rows.
        await Do(() => app.FindAll(".col-xl-4 button").Single(x => x.TextContent == "Add Territory").ClickAsync(new()));
        // The first three cells of each row: territory code, zip from and zip to.
        string Zips() => string.Join(",", app.FindAll(".col-xl-4 fieldset tbody tr").Select(x => string.Join(" ", x.QuerySelectorAll("td").Take(3).Select(td => td.TextContent))));
        app.WaitForAssertion(() => Assert.Equal("101 10000 14999,101 07000 08999", Zips()));
        // Each click removes the first row, so two clicks empty the list before another area is
        // chosen.
        await Do(() => app.Find(".col-xl-4 fieldset tbody tr a").ClickAsync(new()));
        await Do(() => app.Find(".col-xl-4 fieldset tbody tr a").ClickAsync(new()));
        // West, Pacific and 302, then 301, each added in turn; the list keeps the order they were
        // added.
        await Pick(1, "West");
        await Pick(2, "Pacific");
        await Pick(3, "302");
        await Do(() => app.FindAll(".col-xl-4 button").Single(x => x.TextContent == "Add Territory").ClickAsync(new()));
        await Pick(3, "301");
        await Do(() => app.FindAll(".col-xl-4 button").Single(x => x.TextContent == "Add Territory").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Equal(["302", "301"], app.FindAll(".col-xl-4 fieldset tbody tr td:first-child").Select(x => x.TextContent)));
        // Removing the first row drops 302 and leaves 301.
        await Do(() => app.Find(".col-xl-4 fieldset tbody tr a").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Equal(["301"], app.FindAll(".col-xl-4 fieldset tbody tr td:first-child").Select(x => x.TextContent)));

        await Fill("Nora", "North", "nora@zallator.local");
        // Ten digits typed bare show in the table as (555) 987-6543.
        await Do(() => app.Find("#inputPhone").ChangeAsync("5559876543"));
        await Do(() => app.Find(".col-xl-4 form").SubmitAsync(EventArgs.Empty));
        app.WaitForAssertion(() => Assert.Contains("Profile was successfully saved!", app.Markup));
        app.WaitForAssertion(() => Assert.Equal(["Nora North", "nora@zallator.local", "(555) 987-6543", "Pacific"], Row("Nora")[..4]));
        var nora = (await users.GetUsers()).Single(x => x.FirstName == "Nora");
        // The one territory left, 301, is stored as the user's single territory with its zip
        // range.
        Assert.Equal(("Reseller", "90000", "93599"), (nora.RoleName, nora.UserTerritories.Single().ZipFrom, nora.UserTerritories.Single().ZipThru));

        // The link in Rex's row loads that user into the form with his stored role, area and
        // region shown.
        await Do(() => app.FindAll("#datatables-reponsive tbody tr").Single(x => x.TextContent.Contains("Rex")).QuerySelector("a")!.ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Equal("reseller@zallator.local", app.Find("#inputEmail4").GetAttribute("value")));
        Assert.Equal(("Reseller", "West", "Pacific"), (Shown(0), Shown(1), Shown(2)));
        await Do(() => app.Find("#inputLastName").ChangeAsync("Rowe-Smith"));
        // An existing user's form submits as Update Profile, not as a create.
        Assert.Equal("Update Profile", app.Find(".col-xl-4 button[type=submit]").TextContent.Trim());
        await Do(() => app.Find(".col-xl-4 form").SubmitAsync(EventArgs.Empty));
        // After the save the row shows the new last name, with phone and territory as before.
        app.WaitForAssertion(() => Assert.Equal(["Rex Rowe-Smith", "reseller@zallator.local", "(555) 678-9012", "Pacific"], Row("Rex")[..4]));
        var rex = (await users.GetUsers()).Single(x => x.FirstName == "Rex");
        Assert.Equal(("Reseller", "a0000000-0000-0000-0000-000000000002", "b0000000-0000-0000-0000-000000000003", "301"),
            (rex.RoleName, rex.MarketAreaId.ToString(), rex.RegionId.ToString(), rex.UserTerritories.Single().TerritoryName));
    }
}
