/*
 * Exercises the engagement flow end to end in bUnit: creating an engagement from activities picked
 * on a lead page, adding an action type, and then changing status and posting comments on the
 * engagements page. Results are checked twice, in the rendered markup and notifications, and again
 * through the client services, so that a change is known to have reached the server. The sidebar's
 * pending count is checked before and after each change, because creating or completing an
 * engagement must update it. The Offline switch makes posts fail, to show that the page recovers
 * and still accepts a later post.
 */
using Bunit;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Domain.Shared;

namespace ZallaTor.Tests;

// J11-J14: creating an engagement from activities, new action types, the engagements page and comments.
public class EngagementTests : PortalTest
{
    /// <summary>
    /// The action type id of "Send quote" and the user id of Rita, used as select values.
    /// </summary>
    private const string SendQuote = "30000000-0000-0000-0000-000000000002", Rita = "e0000000-0000-0000-0000-000000000002";

    [Fact]
    public async Task J11_CreateEngagementFromSelectedActivities_ChecksActionTypeAndAssignee()
    {
        await SignIn();
        var app = Open("/launch/account/lead/1005");
        // Lead 1005 has four activities. One already carries the info icon that marks an activity
        // tied to an engagement, and one engagement is pending.
        app.WaitForAssertion(() => Assert.Equal(4, app.FindAll(".webAnalyticGrid tbody tr").Count));
        app.WaitForAssertion(() => Assert.Contains("1 pending", app.Find("#sidebar").TextContent));
        Assert.Single(app.FindAll(".webAnalyticGrid .fa-info-circle"));
        // The text of the second and third rows is taken before selecting them, so the linked
        // activities can be matched to these rows later.
        var picked = app.FindAll(".webAnalyticGrid tbody tr").Skip(1).Take(2).Select(x => x.TextContent).ToList();
        // The second row is selected by a row click and the third by its checkbox. Both ways must
        // add to the selection before Create Action appears.
        await Do(() => app.FindAll(".webAnalyticGrid tbody tr")[1].ClickAsync(new()));
        await Do(() => app.FindAll(".webAnalyticGrid tbody tr input[type=checkbox]")[2].ChangeAsync(true));
        app.WaitForAssertion(() => Assert.Contains("Create Action", app.Find(".webAnalyticGrid fluent-button").TextContent));

        // Saving checks the action type first and the assignee second, so each missing value gives
        // its own error in that order.
        await Do(() => app.Find("#add-activity-action .text-end button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("danger: No valid action type has been selected.", Notifications));
        await Do(() => app.Find("#add-activity-action select").ChangeAsync(SendQuote));
        await Do(() => app.Find("#add-activity-action .text-end button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("danger: All actions must be assigned to a user.", Notifications));
        await Do(() => app.FindAll("#add-activity-action select")[1].ChangeAsync(Rita));
        await Do(() => app.Find("#add-activity-action input[type=date]").ChangeAsync("2026-12-20"));
        await Do(() => app.Find("#add-activity-action fluent-text-area").ChangeAsync("Call about samples"));
        // The note must show as the area's current value before saving, so that it is part of the
        // request.
        app.WaitForAssertion(() => Assert.Equal("Call about samples", app.Find("#add-activity-action fluent-text-area").GetAttribute("current-value")));
        await Do(() => app.Find("#add-activity-action .text-end button").ClickAsync(new()));

        app.WaitForAssertion(() => Assert.Contains("success: Engagement was successfully created", Notifications));
        // The two newly linked activities join the one already marked, giving three icons, and the
        // pending count rises from one to two.
        app.WaitForAssertion(() => Assert.Equal(3, app.FindAll(".webAnalyticGrid .fa-info-circle").Count));
        app.WaitForAssertion(() => Assert.Contains("2 pending", app.Find("#sidebar").TextContent));
        // The dialog is closed by a JS call that clicks the close element.
        Assert.Contains(JSInterop.Invocations["blazor.actions.triggerClick"], x => (string)x.Arguments[0]! == ".close-create-action");

        // The engagement list comes newest first, so First() is the one just created.
        var engagement = (await Services.GetRequiredService<IEngagementService>().GetEngagementListAsync()).First();
        Assert.Equal(("Fabrikam Inc", "Send quote", EnumEngagementStatus.Pending, "Call about samples", new DateTime(2026, 12, 20)),
            (engagement.CompanyName, engagement.ActionTypeName, engagement.Status, engagement.ExtraNote, engagement.DueDate));
        var activities = await Services.GetRequiredService<IAnalyticService>().GetWebActivitiesByEngagementId(engagement.Id);
        Assert.Equal(2, activities.Count);
        // Each picked row's text must contain the product name of one of the engagement's two
        // activities.
        Assert.All(picked, x => Assert.Contains(activities, a => x.Contains(a.ProductName!)));
    }

    [Fact]
    public async Task J12_PowerUserAddsActionType_EmptyNameRefused()
    {
        await SignIn();
        var app = Open("/launch/account/lead/1001");
        app.WaitForAssertion(() => Assert.Contains("Add", app.Find("#add-activity-action .input-group-append").TextContent));
        // Two clicks with no name typed must end in the empty-name error.
        await Do(() => app.Find("#add-activity-action .input-group-append button").ClickAsync(new()));
        await Do(() => app.Find("#add-activity-action .input-group-append button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("danger: New action type name cannot be empty!", Notifications));

        await Do(() => app.Find("#add-activity-action input[type=text]").ChangeAsync("Send samples"));
        await Do(() => app.Find("#add-activity-action .input-group-append button").ClickAsync(new()));
        // The new type is appended after the existing ones, behind the placeholder option.
        app.WaitForAssertion(() => Assert.Equal(["***", "Call back", "Send quote", "Schedule visit", "Send samples"],
            app.FindAll("#add-activity-action select")[0].QuerySelectorAll("option").Select(x => x.TextContent)));
    }

    [Fact]
    public async Task J13_J14_EngagementDetail_SavesStatus_AddsComment_EmptyCommentRefused()
    {
        await SignIn();
        var app = Open("/launch/engagement");
        // Two engagements are listed. Following the first link opens its detail route with the
        // engagement's id.
        app.WaitForAssertion(() => Assert.Equal(["Pending", "Completed"], app.FindAll(".dxbl-grid tbody .badge").Select(x => x.TextContent)));
        await Do(() => app.Find(".dxbl-grid tbody a").ClickAsync(new()));
        Assert.Equal("http://localhost/launch/engagement/40000000-0000-0000-0000-000000000001", Nav.Uri);
        // The status radio group lists three states, with Pending checked. The engagement has two
        // linked activities.
        app.WaitForAssertion(() => Assert.Equal(["Pending", "Completed", "Suspended"], app.FindAll(".dxbl-radio-group label").Select(x => x.TextContent.Trim())));
        app.WaitForAssertion(() => Assert.Equal("Pending", app.Find(".dxbl-radio-group input[checked]").ParentElement!.TextContent.Trim()));
        app.WaitForAssertion(() => Assert.Equal(2, app.FindAll(".webAnalyticGrid tbody tr").Count));

        app.WaitForAssertion(() => Assert.Contains("1 pending", app.Find("#sidebar").TextContent));
        app.WaitForAssertion(() => Assert.Contains("No comment available", app.Markup));
        // An empty comment is refused with the server's message, and the overlay must clear
        // afterwards.
        await Do(() => app.Find(".input-container-box fluent-button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("danger: Empty comment not allowed", Notifications));
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".input-container-box ~ .fluent-overlay")));
        await Do(() => app.Find(".input-container-box fluent-text-area").ChangeAsync("Customer called back"));
        app.WaitForAssertion(() => Assert.Equal("Customer called back", app.Find(".input-container-box fluent-text-area").GetAttribute("current-value")));
        Offline = true;
        await Do(() => app.Find(".input-container-box fluent-button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Equal(2, Notifications.Count(x => x == $"danger: {NoServer}"))); // the post, then the reload
        Offline = false;
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".input-container-box ~ .fluent-overlay")));
        // The text is entered again and confirmed before the next post, so that the successful
        // post sends it.
        await Do(() => app.Find(".input-container-box fluent-text-area").ChangeAsync("Customer called back"));
        app.WaitForAssertion(() => Assert.Equal("Customer called back", app.Find(".input-container-box fluent-text-area").GetAttribute("current-value")));
        await Do(() => app.Find(".input-container-box fluent-button").ClickAsync(new()));
        // Whitespace and line breaks are collapsed, so the comment reads as author, message and
        // relative time on one line.
        app.WaitForAssertion(() => Assert.Equal("Paula Power Customer called back just now",
            string.Join(" ", app.Find(".msg-context").TextContent.Split(' ', '\r', '\n').Where(x => x.Length > 0))));

        // Choosing the second radio button sets Completed. After the save, both badges read
        // Completed and the sidebar no longer shows a pending count.
        await Do(() => app.FindAll(".dxbl-radio-group input")[1].ChangeAsync(true));
        await Do(() => app.Find("fluent-card fluent-button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("success: Engagement status was successfully updated!", Notifications));
        app.WaitForAssertion(() => Assert.Equal(["Completed", "Completed"], app.FindAll(".dxbl-grid tbody .badge").Select(x => x.TextContent)));
        app.WaitForAssertion(() => Assert.DoesNotContain("pending", app.Find("#sidebar").TextContent));

        // Closing the detail returns to the list route and removes the status editor.
        await Do(() => app.FindAll("button").Single(x => x.TextContent.Contains("close view")).ClickAsync(new()));
        Assert.Equal("http://localhost/launch/engagement", Nav.Uri);
        app.WaitForAssertion(() => Assert.Empty(app.FindAll(".dxbl-radio-group")));
    }
}
