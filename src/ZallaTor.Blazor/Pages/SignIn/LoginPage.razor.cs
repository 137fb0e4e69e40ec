/*
 * Signs a user in through an EditForm bound to a SignInRequestDto. On submit, AuthenticateForm
 * calls the auth service and stores the returned token and the profile under separate storage
 * keys. It then queries the authentication state provider and moves to the dashboard, and any
 * failure is shown as an error toast. The _isBusy flag disables the fieldset and shows a progress
 * overlay while the call runs, and a finally block clears it on every path.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZallaTor.Blazor.Layout;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Utils;

namespace ZallaTor.Blazor.Pages.SignIn;

[Layout(typeof(SignInLayout))]
[Route("/")]
public class LoginPage : ComponentBase
{
    [Inject] private AuthenticationStateProvider _authStateProvider { get; set; }
    [Inject] private NavigationManager _nav { get; set; }
    [Inject] private IStorage _storageService { get; set; }
    [Inject] private IToastService _toastService { get; set; }
    [Inject] private IAuthService _authService { get; set; }

    bool _isBusy = false;
    

    /// <summary>
    /// The same instance goes to EditForm as Model and is bound by both inputs, so AuthenticateForm
    /// sends exactly what the user typed.
    /// </summary>
    public SignInRequestDto model { get; set; } = new SignInRequestDto();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "ZallaTor - Sign In")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.AddMarkupContent(4, "<div class=\"d-flex align-items-center mb-4\"><div class=\"w-100\"><h3>Sign In</h3></div></div>\r\n");

        builder.OpenComponent<EditForm>(5);
        // OnSubmit calls the handler directly, so no EditContext validation runs before
        // AuthenticateForm.
        builder.AddComponentParameter(6, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, AuthenticateForm));
        builder.AddComponentParameter(7, "Model", model);
        // The EditContext argument is unused; BuildFormContent builds the fields.
        builder.AddAttribute(8, "ChildContent", (RenderFragment<EditContext>)(context => form => BuildFormContent(form)));
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder form)
    {
        form.OpenElement(9, "fieldset");
        // While busy, the disabled fieldset blocks edits and the submit button.
        form.AddAttribute(10, "disabled", _isBusy);

        form.OpenElement(11, "div");
        form.AddAttribute(12, "class", "form-group mb-3");
        form.AddMarkupContent(13, "<label class=\"label\" for=\"name\">Username</label>\r\n            ");
        form.OpenElement(14, "input");
        // Labelled Username, but typed as email and bound to model.EmailAddress.
        form.AddAttribute(15, "type", "email");
        form.AddAttribute(16, "class", "form-control");
        form.AddAttribute(17, "placeholder", "Username");
        form.AddAttribute(18, "required");
        form.AddAttribute(19, "value", BindConverter.FormatValue(model.EmailAddress));
        form.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, value => model.EmailAddress = value, model.EmailAddress));
        form.SetUpdatesAttributeName("value");
        form.CloseElement();
        form.CloseElement();
        form.AddMarkupContent(21, "\r\n        ");

        form.OpenElement(22, "div");
        form.AddAttribute(23, "class", "form-group mb-3");
        form.AddMarkupContent(24, "<label class=\"label\" for=\"password\">Password</label>\r\n            ");
        form.OpenElement(25, "input");
        form.AddAttribute(26, "type", "password");
        form.AddAttribute(27, "class", "form-control");
        form.AddAttribute(28, "placeholder", "Password");
        form.AddAttribute(29, "required");
        form.AddAttribute(30, "value", BindConverter.FormatValue(model.Password));
        form.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, value => model.Password = value, model.Password));
        form.SetUpdatesAttributeName("value");
        form.CloseElement();
        form.CloseElement();
        form.AddMarkupContent(32, "\r\n        ");
        // A plain submit button: clicking it submits the EditForm, which reaches AuthenticateForm
        // through OnSubmit.
        form.AddMarkupContent(33, "<div class=\"form-group\"><button type=\"submit\" class=\"form-control btn btn-primary rounded submit px-3\">Sign In</button></div>\r\n        ");
        form.AddMarkupContent(34, "<div class=\"form-group d-md-flex\"><div class=\"w-100 text-md-center\"><a href=\"/ForgotPassword\"><i class=\"fa fa-lock pe-2\"></i> Forgot Password?</a></div></div>");
        form.CloseElement();
        form.AddMarkupContent(35, "\r\n    ");

        // The overlay sits inside the form content; it can't be dismissed, and VisibleChanged
        // writes any change back to _isBusy.
        form.OpenComponent<FluentOverlay>(36);
        form.AddComponentParameter(37, "Dismissable", false);
        form.AddComponentParameter(38, "Opacity", 0.4);
        form.AddComponentParameter(39, "Visible", _isBusy);
        form.AddComponentParameter(40, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isBusy = value));
        form.AddAttribute(41, "ChildContent", (RenderFragment)(overlay =>
        {
            overlay.OpenComponent<FluentProgressRing>(42);
            overlay.CloseComponent();
        }));
        form.CloseComponent();
    }

    private async Task AuthenticateForm()
    {
        try
        {
            _isBusy = true;
            var result = await _authService.SignIn(model);
            // A null result ends here with nothing stored, and the finally block still clears
            // _isBusy.
            if (result == null)
            {
                return;
            }
         
            // Show success message
            _toastService.ShowSuccess($"Login successfull ... Welcome {result.FirstName}");
        
            // The token is stored first because the next line blanks it on result; a null token is
            // stored as an empty string.
            await _storageService.Set(StorageKeys.Token, result.JwToken ?? string.Empty);
            result.JwToken = string.Empty;
            // The profile is serialized after the token is blanked, so the Profile entry doesn't
            // repeat the token.
            await _storageService.Set(StorageKeys.Profile, Fns.SerializeObject(result));

            // Update authentication state
            await _authStateProvider.GetAuthenticationStateAsync();
        
            // Redirect to dashboard
            _nav.NavigateTo("/launch/dashboard");
        }
        catch (Exception e)
        {
            // Any exception from the service, storage or serialization calls ends up as an error
            // toast with its message.
            _toastService.ShowError(e.Message);
        }
        finally
        {
            // Runs on success, early return and failure alike, so the busy flag is cleared on each
            // path.
            _isBusy = false;
        }
    }
}
