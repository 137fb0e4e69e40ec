/*
 * Drives the sign-in, password, profile and layout pages through the whole App and checks what
 * shows, the address the navigation manager ends on, local storage and the messages passed to the
 * notification function. Several steps set Offline for one submit to see the unreachable-server
 * message, then repeat it online. The reset test reads the emailed link from console output to get
 * its token, and the tests that change a password end by signing in with the new one.
 */
using Bunit;
using Microsoft.AspNetCore.Components;

namespace ZallaTor.Tests;

// J1-J5 and J17: signing in and out, the password pages, the profile panel and the portal layout.
public class SignInTests : PortalTest
{
    /// <summary>
    /// Offline, the wrong password shows the unreachable message; online it gives the server's
    /// danger notification and the address stays at the root.
    /// </summary>
    [Fact]
    public async Task J1_SignIn_StoresTokenAndLandsOnDashboard_WrongPasswordShowsServerMessage()
    {
        var app = Open("/");
        await Do(() => app.WaitForElement("input[type=email]").ChangeAsync("power@zallator.local"));
        await Do(() => app.Find("input[type=password]").ChangeAsync("wrong"));
        Offline = true;
        await Do(() => app.Find("form").SubmitAsync(EventArgs.Empty));
        app.WaitForAssertion(() => Assert.Contains(NoServer, app.Markup));
        Offline = false;
        await Do(() => app.Find("form").SubmitAsync(EventArgs.Empty));
        app.WaitForAssertion(() => Assert.Contains("danger: Invalid email address or password!", Notifications));
        Assert.Equal("http://localhost/", Nav.Uri);

        await Do(() => app.Find("input[type=password]").ChangeAsync("Passw0rd!"));
        await Do(() => app.Find("form").SubmitAsync(EventArgs.Empty));
        // After sign-in the header shows the name with its role, and the profile is kept as JSON
        // under "Profile" in local storage.
        app.WaitForAssertion(() => Assert.Contains("Paula Power</b> (PowerUser)", app.Markup));
        Assert.Equal("http://localhost/launch/dashboard", Nav.Uri);
        Assert.Contains("Login successfull ... Welcome Paula", app.Markup);
        Assert.True(LocalStorage.ContainsKey("Token"));
        Assert.Contains("\"FirstName\":\"Paula\"", LocalStorage["Profile"]);
    }

    [Fact]
    public async Task J2_J3_ForgotPassword_SendsLink_ResetPasswordSetsNewOne()
    {
        // The reset link is read from the text written to the console, so the console is
        // redirected and restored in finally for every later writer.
        var console = Console.Out;
        var output = new StringWriter();
        // Synchronized locks on the wrapper for each write, so the read below takes that same lock
        // to get a whole text.
        var writer = TextWriter.Synchronized(output);
        var app = Open("/ForgotPassword");
        // An invalid email is turned down before the console is captured, so no link comes from
        // it.
        await Do(() => app.WaitForElement("input[type=email]").ChangeAsync("not-an-email"));
        await Do(() => app.Find("button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("danger: You have provided an invalid email address!", Notifications));

        Console.SetOut(writer);
        try
        {
            await Do(() => app.Find("input[type=email]").ChangeAsync("bd@zallator.local"));
            await Do(() => app.Find("button").ClickAsync(new()));
            app.WaitForAssertion(() => Assert.Contains("success: Reset password link has been sent to your email.", Notifications));
        }
        finally
        {
            Console.SetOut(console);
        }
        string text;
        lock (writer) text = output.ToString(); // the console loggers of other tests may still write to it
        // The token is the 32 characters after the path in the first link written.
        var token = text.Split("/account/resetpassword/")[1][..32];

        // A made-up token shows the expired-token notification.
        Nav.NavigateTo("/account/resetpassword/not-a-token");
        app.WaitForAssertion(() => Assert.Contains("danger: Invalid token or token has expired!", Notifications));

        Nav.NavigateTo($"/account/resetpassword/{token}");
        // A valid token opens the page showing the account's email.
        app.WaitForAssertion(() => Assert.Contains("bd@zallator.local", app.Find(".text-danger").TextContent));
        await Do(() => app.FindAll("input[type=password]")[0].ChangeAsync("NewPass1!"));
        await Do(() => app.FindAll("input[type=password]")[1].ChangeAsync("NewPass2!"));
        await Do(() => app.Find("button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("danger: New password and confirm password do not match!", Notifications));

        await Do(() => app.FindAll("input[type=password]")[1].ChangeAsync("NewPass1!"));
        await Do(() => app.Find("button").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("success: Password has been successfully changed!", Notifications));
        Assert.Equal("http://localhost/", Nav.Uri);
        await SignIn("bd@zallator.local", "NewPass1!");
    }

    [Fact]
    public async Task J4_SignOut_RemovesTokenAndGoesHome_DashboardSignedOutGoesHome()
    {
        await SignIn();
        var app = Open("/launch/dashboard");
        // The dropdown item without data-bs-toggle is the one that signs out.
        await Do(() => app.WaitForElement("a.dropdown-item:not([data-bs-toggle])").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav.Uri));
        Assert.False(LocalStorage.ContainsKey("Token"));

        // Without a token the dashboard sends the browser back to the root.
        Nav.NavigateTo("/launch/dashboard");
        app.WaitForAssertion(() => Assert.Equal("http://localhost/", Nav.Uri));
    }

    [Fact]
    public async Task J5_Profile_ShowsUser_ChangePasswordChecksBothPasswords()
    {
        await SignIn("rsm@zallator.local");
        var app = Open("/launch/dashboard");
        // Spaces and line breaks are collapsed, so the card's text compares regardless of how the
        // markup is laid out.
        app.WaitForAssertion(() => Assert.Equal("Rita Reyes RSM rsm@zallator.local",
            string.Join(" ", app.Find("#edit-user-information .card-body").TextContent.Split(' ', '\r', '\n').Where(x => x.Length > 0))));

        // Fills the fields in order, current, new and confirm, waiting for each one's
        // current-value to update before the next, then clicks the button.
        async Task Submit(params string[] values)
        {
            for (var i = 0; i < values.Length; i++)
            {
                await Do(() => app.FindAll("#edit-user-information fluent-text-field")[i].ChangeAsync(values[i]));
                app.WaitForAssertion(() => Assert.Equal(values[i], app.FindAll("#edit-user-information fluent-text-field")[i].GetAttribute("current-value")));
            }
            await Do(() => app.Find("#edit-user-information fluent-button").ClickAsync(new()));
        }

        // New and confirm differ by one character.
        await Submit("Passw0rd!", "Abc12345!", "Abc1234!");
        app.WaitForAssertion(() => Assert.Contains("danger: Your new passwords did not match!", Notifications));
        Offline = true;
        await Submit("Passw0rd!", "Abc12345!", "Abc12345!");
        app.WaitForAssertion(() => Assert.Contains($"danger: {NoServer}", Notifications));
        Offline = false;
        // A wrong current password is rejected by the server with its own message.
        await Submit("NotMine", "Abc12345!", "Abc12345!");
        app.WaitForAssertion(() => Assert.Contains("danger: Your current password is not correct!", Notifications));
        await Submit("Passw0rd!", "Abc12345!", "Abc12345!");
        app.WaitForAssertion(() => Assert.Contains("success: Password was successfully changed!", Notifications));
        await SignIn("rsm@zallator.local", "Abc12345!");
    }

    [Fact]
    public async Task J17_Layout_SidebarReachesEveryPage_HamburgerCollapses_UnknownAddressIs404()
    {
        await SignIn();
        var app = Open("/launch/dashboard");
        // Only visible sidebar links are followed; for the power user they must reach these seven
        // pages in this order.
        var links = app.WaitForElements(".sidebar-item:not(.d-none) .sidebar-link").Select(x => x.GetAttribute("href")!).ToList();
        var headings = new List<string>();
        foreach (var link in links)
        {
            Nav.NavigateTo(link);
            headings.Add(app.WaitForElement("main h3").TextContent.Trim());
        }
        Assert.Equal(["Dashboard", "Manage company", "Manage leads", "Manage Engagement", "Weekly report", "Monthly report", "Manage Users"], headings);

        // One click collapses the sidebar, a second brings it back.
        await Do(() => app.Find(".sidebar-toggle").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.Contains("collapse", app.Find("#sidebar").ClassList));
        await Do(() => app.Find(".sidebar-toggle").ClickAsync(new()));
        app.WaitForAssertion(() => Assert.DoesNotContain("collapse", app.Find("#sidebar").ClassList));

        // An address no page matches renders the 404 heading.
        Nav.NavigateTo("/no/such/page");
        app.WaitForAssertion(() => Assert.Equal("404", app.Find("h1").TextContent));
    }
}
