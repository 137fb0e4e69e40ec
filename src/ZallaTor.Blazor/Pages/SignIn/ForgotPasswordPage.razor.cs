/*
 * Lets a user either ask for a password-reset email or, when the page is opened with a reset
 * token, set a new password. When a token arrives, OnParametersSetAsync switches the page into
 * password-change mode and ValidatePasswordToken asks the auth service to check it. A valid token
 * replaces model with the returned DTO, which SubmitPasswordChange later sends back with the typed
 * passwords. Without a token, SubmitPasswordResetRequest checks the typed email and asks the
 * service to send a link. BuildRenderTree draws one of the two forms, chosen by isPasswordReset,
 * and then a progress overlay driven by _isBusy, which each async step sets around its service
 * call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Layout;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Utils;

namespace ZallaTor.Blazor.Pages.SignIn;

/// <summary>
/// The second route carries the token in the path, while the first route only ever shows the
/// request form.
/// </summary>
[Layout(typeof(SignInLayout))]
[Route("/ForgotPassword")]
[Route("/account/resetpassword/{resetToken}")]
public class ForgotPasswordPage : ComponentBase
{
    [Inject] private NavigationManager _nav { get; set; }
    [Inject] private IAuthService _authService { get; set; }
    [Inject] private IJSRuntime _jsruntime { get; set; }
        
    /// <summary>
    /// Filled from the second route's segment, and the query attribute lets a resetToken query
    /// value supply it too; null or empty means no reset is in progress.
    /// </summary>
    [SupplyParameterFromQuery] [Parameter] public string resetToken { get; set; }
    
    /// <summary>
    /// True while a service call is pending; it disables the active fieldset and shows the overlay.
    /// </summary>
    private bool _isBusy;
    private string email = string.Empty;
    /// <summary>
    /// Shown at the top of the password-change form: first the progress text, then the account
    /// email once validation succeeds.
    /// </summary>
    private string status = string.Empty;
    /// <summary>
    /// Chooses which form BuildRenderTree draws; it is set by OnParametersSetAsync and cleared
    /// again when validation fails.
    /// </summary>
    private bool isPasswordReset = false;
    
    /// <summary>
    /// Replaced wholesale by the validated DTO, so the password inputs bind to the same instance
    /// that SubmitPasswordChange sends.
    /// </summary>
    private PasswordResetTokenDto model = new PasswordResetTokenDto();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "ZallaTor - Forgot Password")));
        builder.CloseComponent();

        if (isPasswordReset)
        {
            BuildPasswordChangeForm(builder);
        }
        else
        {
            BuildResetRequestForm(builder);
        }

        // Sequence numbers carry on past both forms (3–40 and 41–64), so each source location
        // keeps its own fixed number, which the renderer's diff relies on when the branch above
        // switches.
        builder.OpenComponent<FluentOverlay>(65);
        // Not dismissable, so the user can't click it away mid-call; VisibleChanged writes any
        // change back to _isBusy.
        builder.AddComponentParameter(66, "Dismissable", false);
        builder.AddComponentParameter(67, "Opacity", 0.4);
        builder.AddComponentParameter(68, "Visible", _isBusy);
        builder.AddComponentParameter(69, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isBusy = value));
        builder.AddAttribute(70, "ChildContent", (RenderFragment)(overlay =>
        {
            overlay.OpenComponent<FluentProgressRing>(71);
            overlay.CloseComponent();
        }));
        builder.CloseComponent();
    }

    private void BuildPasswordChangeForm(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(3, "<div class=\"d-flex align-items-center mb-2\"><div><h5>Provide new password</h5></div></div>\r\n    ");
        builder.OpenElement(4, "fieldset");
        // A disabled fieldset disables every input and button inside it while a call is running.
        builder.AddAttribute(5, "disabled", _isBusy);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "form-group mb-0 text-danger");
        builder.AddContent(8, status);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n        ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "form-group mb-3");
        builder.AddMarkupContent(12, "<label class=\"label\" for=\"name\">New password</label>\r\n            ");
        builder.OpenElement(13, "input");
        builder.AddAttribute(14, "type", "password");
        builder.AddAttribute(15, "class", "form-control");
        builder.AddAttribute(16, "placeholder", "Password");
        builder.AddAttribute(17, "required");
        builder.AddAttribute(18, "value", BindConverter.FormatValue(model.NewPassword));
        // Binds on the change event, so model.NewPassword updates when the field loses focus
        // rather than per keystroke; SetUpdatesAttributeName marks value as the attribute this
        // event updates.
        builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, value => model.NewPassword = value, model.NewPassword));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(20, "\r\n        ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "form-group mb-3");
        builder.AddMarkupContent(23, "<label class=\"label\" for=\"name\">Confirm new password</label>\r\n            ");
        builder.OpenElement(24, "input");
        builder.AddAttribute(25, "type", "password");
        builder.AddAttribute(26, "class", "form-control");
        builder.AddAttribute(27, "placeholder", "Confirm Password");
        builder.AddAttribute(28, "required");
        builder.AddAttribute(29, "value", BindConverter.FormatValue(model.ConfirmPassword));
        builder.AddAttribute(30, "onchange", EventCallback.Factory.CreateBinder(this, value => model.ConfirmPassword = value, model.ConfirmPassword));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n\r\n        ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "form-group");
        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "type", "submit");
        builder.AddAttribute(36, "class", "form-control btn btn-primary rounded submit px-3");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitPasswordChange));
        builder.AddContent(38, "Submit");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(39, "\r\n        ");
        builder.AddMarkupContent(40, "<div class=\"form-group d-md-flex\"><div class=\"w-100 text-md-center\"><a href=\"/\"><i class=\"fa fa-chevron-left pe-2\"></i> Back to login</a></div></div>");
        builder.CloseElement();
    }

    private void BuildResetRequestForm(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(41, "<div class=\"d-flex align-items-center mb-4\"><div><h3>Forgot Password</h3></div></div>\r\n    ");
        builder.OpenElement(42, "fieldset");
        builder.AddAttribute(43, "disabled", _isBusy);
        builder.AddMarkupContent(44, "<div class=\"form-group mb-3\">\r\n            Enter your email address and we will send you a link to reset your password.\r\n        </div>\r\n        ");

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "form-group pt-4 mb-3");
        builder.AddMarkupContent(47, "<label class=\"label\" for=\"name\">Email address</label>\r\n            ");
        builder.OpenElement(48, "input");
        builder.AddAttribute(49, "type", "email");
        builder.AddAttribute(50, "class", "form-control");
        builder.AddAttribute(51, "placeholder", "Email address");
        builder.AddAttribute(52, "required");
        builder.AddAttribute(53, "value", BindConverter.FormatValue(email));
        // email is cleared after every submit attempt, so this input shows empty again afterwards.
        builder.AddAttribute(54, "onchange", EventCallback.Factory.CreateBinder(this, value => email = value, email));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(55, "\r\n\r\n        ");

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "form-group");
        builder.OpenElement(58, "button");
        builder.AddAttribute(59, "type", "submit");
        builder.AddAttribute(60, "class", "form-control btn btn-primary rounded submit px-3");
        builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitPasswordResetRequest));
        builder.AddContent(62, "Submit");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(63, "\r\n        ");
        builder.AddMarkupContent(64, "<div class=\"form-group d-md-flex\"><div class=\"w-100 text-md-center\"><a href=\"/\"><i class=\"fa fa-chevron-left pe-2\"></i> Back to login</a></div></div>");
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // With no token the page stays on the request form.
        if (string.IsNullOrEmpty(resetToken))
        {
            return;
        }
        
        // Going to validate if we are getting the reset token from the url
        isPasswordReset = true;
        // The flag is set before the await, so the render that happens while validation is pending
        // already shows the change form with the "Validating token" status.
        await ValidatePasswordToken();
    }

    private async Task ValidatePasswordToken()
    {
        if (string.IsNullOrEmpty(resetToken))
        {
            return;
        }
   
        _isBusy = true;
        status = "Validating token ... please wait";
        // A null response means the token was rejected or has expired; any other response is the
        // DTO for the account.
        var resp = await _authService.ValidatePasswordResetToken(resetToken);
        _isBusy = false;
        if (resp != null)
        {
            // Keeps the returned DTO, including its email, as the object the new-password fields
            // fill in.
            model = resp;
            status = model.Email;
            _jsruntime.ShowSuccess("Validation successfull, please provide new password");
        }
        else
        {
            status = "Invalid token or token has expired!";
            // Falls back to the request form, because there is no valid token to change a password
            // with.
            isPasswordReset = false;
        }
    }
    
    private async Task SubmitPasswordResetRequest()
    {
        // end user is trying to submit reset password request
        var isValidEmail = Fns.ValidateEmail(email);
        // An invalid address is rejected before any service call, and the field is emptied.
        if (!isValidEmail)
        {
            _jsruntime.ShowError("You have provided an invalid email address!");
            email = string.Empty;
            return;
        }
        
        _isBusy = true;
        var resp = await _authService.RequestPasswordReset(email);
        _isBusy = false;
        // Only a response with Status true shows a confirmation; a null response or Status false
        // shows nothing here.
        if (resp is { Status: true })
        {
            // Reset password request has been accepted
            _jsruntime.ShowSuccess("Reset password link has been sent to your email.");
        }

        // The address is cleared whatever the outcome, and StateHasChanged asks for a render so
        // the emptied input and the hidden overlay appear.
        email = string.Empty;
        StateHasChanged();
    }

    private async Task SubmitPasswordChange()
    {
        // Validate new password
        var msg = model.ValidateNewPassword();
        // Any non-empty message from ValidateNewPassword blocks the submit and is shown as an
        // error.
        if (!string.IsNullOrEmpty(msg))
        {
            _jsruntime.ShowError(msg);
            return;
        }

        _isBusy = true;
        var resp = await _authService.ResetPassword(model);
        _isBusy = false;

        // A null response leaves the user on the form with their entries still in place.
        if (resp == null)
        {
            return;
        }

        _jsruntime.ShowSuccess("Password has been successfully changed!");
        // "/" is the LoginPage route, so the user lands back on the sign-in form.
        _nav.NavigateTo("/");
    }
}
