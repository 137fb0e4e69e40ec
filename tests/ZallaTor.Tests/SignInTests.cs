using Bunit;
using ZallaTor.Blazor;

namespace ZallaTor.Tests;

public class SignInTests : PortalTest
{
    [Fact]
    public void J1_SignIn_StoresTokenAndLandsOnDashboard_WrongPasswordShowsServerMessage()
    {
        var app = Open("/");
        app.WaitForElement("input[type=email]");
        app.Find("input[type=email]").Change("power@zallator.local");
        app.Find("input[type=password]").Change("wrong");
        app.Find("form").Submit();
        app.WaitForAssertion(() => Assert.Contains("danger: Invalid email address or password!", Notifications));
        Assert.EndsWith("/", Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);

        app.Find("input[type=password]").Change("Passw0rd!");
        app.Find("form").Submit();
        app.WaitForAssertion(() => Assert.Contains("Paula Power", app.Markup), TimeSpan.FromSeconds(5));
        Assert.Contains("Login successfull ... Welcome Paula", app.Markup);
        Assert.True(LocalStorage.ContainsKey("Token"));
    }
}
