/*
 * Renders a Bootstrap off-canvas profile panel that shows the bound user's name, role and email,
 * and hosts a change-password form. BuildRenderTree lays out the panel and hands the two cards to
 * helpers that each open their own region. The password form binds three FluentTextField rows to
 * PasswordRequest, and its Submit button calls ChangePassword. The _isBusy flag is state shared
 * between these parts: it disables the button and shows the progress overlay while the request
 * runs. ChangePassword checks the two new passwords locally, sends the request through
 * IUserService, reports the outcome as JS notifications and clears the form on success.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Services.Implementation;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Layout.NavComponents
{
    public class ManageProfile : ComponentBase
    {
        [Inject] private Microsoft.JSInterop.IJSRuntime js { get; set; }
        [Inject] IUserService _userService { get; set; }

        /// <summary>
        /// Defaults to an empty UserDto so the name, role and email lines can render before a
        /// parent supplies one.
        /// </summary>
        [Parameter] public UserDto User { get; set; } = new();
        /// <summary>
        /// Model of the EditForm. After a successful change, ChangePassword replaces it with a new
        /// instance, which empties all three fields on the next render.
        /// </summary>
        public ChangePasswordRequestDto PasswordRequest { get; set; } = new ChangePasswordRequestDto();
        /// <summary>
        /// True only while ChangePassword awaits the service. It drives both the button's Disabled
        /// state and the overlay's Visible state.
        /// </summary>
        private bool _isBusy { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "offcanvas offcanvas-end");
            builder.AddAttribute(2, "tabindex", "-1");
            builder.AddAttribute(3, "id", "edit-user-information");
            // Matches the id of the title heading in the header markup below, so the panel is
            // labelled by its "Profile" heading.
            builder.AddAttribute(4, "aria-labelledby", "offcanvasExampleLabels");
            builder.AddMarkupContent(5, "<div class=\"offcanvas-header\"><h5 class=\"offcanvas-title\" id=\"offcanvasExampleLabels\">Profile</h5>\r\n        <button type=\"button\" class=\"btn-close text-reset\" data-bs-dismiss=\"offcanvas\" aria-label=\"Close\"></button></div>\r\n    ");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "offcanvas-body");
            builder.OpenElement(8, "div");
            builder.OpenElement(9, "div");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "card mb-3");
            builder.AddMarkupContent(12, "<div class=\"card-header\"><h5 class=\"card-title mb-0\">Profile Details</h5></div>\r\n                    ");
            // Each helper takes a starting sequence number and opens its own region, so its
            // internal numbers restart at 0. The outer numbers can skip from 13 to 28 and from 29
            // to 86, because they only need to stay fixed for each call site.
            RenderProfileDetails(builder, 13);
            builder.AddMarkupContent(28, "\r\n                    <hr class=\"my-0\">\r\n                    ");
            RenderChangePasswordCard(builder, 29);
            builder.AddMarkupContent(86, "\r\n                    <hr class=\"my-0\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // These five closes match the five elements opened above: the off-canvas div, the body
            // div, two wrapper divs and the card div.
            builder.CloseElement();
        }

        private void RenderProfileDetails(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card-body text-center");
            builder.AddMarkupContent(2, "<img src=\"img/avatars/avatar.jpg\" class=\"img-fluid rounded-circle me-1 mt-n2\" alt width=\"128\" height=\"128\">\r\n                        ");
            builder.OpenElement(3, "h5");
            builder.AddAttribute(4, "class", "card-title mb-0");
            // AddContent output is HTML-encoded text, unlike the AddMarkupContent literals around
            // it, so user fields cannot inject tags.
            builder.AddContent(5, User.FirstName);
            builder.AddContent(6, " ");
            builder.AddContent(7, User.LastName);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n                        ");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "text-muted mb-2");
            builder.AddContent(11, User.RoleName);
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n                        ");
            builder.OpenElement(13, "div");
            builder.AddContent(14, User.Email);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderChangePasswordCard(RenderTreeBuilder builder, int sequence)
        {
            // The EditContext that the form passes in is ignored. The fragment always renders the
            // same password form against PasswordRequest, which is the object given as Model
            // below.
            RenderFragment<EditContext> formContent = context => formBuilder => RenderPasswordForm(formBuilder);

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card-body");
            builder.AddMarkupContent(2, "<h5 class=\"h6 card-title\">Change password</h5>\r\n                        ");
            builder.OpenComponent<EditForm>(3);
            builder.AddComponentParameter(4, "Model", PasswordRequest);
            builder.AddAttribute(5, "ChildContent", formContent);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void RenderPasswordForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");
            builder.OpenElement(1, "table");
            builder.AddAttribute(2, "class", "w-100");
            // Each row gets the current value for display, a setter that writes typed text back
            // into PasswordRequest, and an expression naming the same property so the field can
            // identify itself to the form's EditContext.
            RenderPasswordRow(builder, 3, "Current password:", PasswordRequest.OldPassword,
                value => PasswordRequest.OldPassword = value, () => PasswordRequest.OldPassword);
            builder.AddMarkupContent(4, "\r\n                                    ");
            RenderPasswordRow(builder, 5, "New password:", PasswordRequest.NewPassword,
                value => PasswordRequest.NewPassword = value, () => PasswordRequest.NewPassword);
            builder.AddMarkupContent(6, "\r\n                                    ");
            RenderPasswordRow(builder, 7, "Confirm password:", PasswordRequest.ConfirmedPassword,
                value => PasswordRequest.ConfirmedPassword = value, () => PasswordRequest.ConfirmedPassword);
            builder.AddMarkupContent(8, "\r\n                                    ");
            builder.OpenElement(9, "tr");
            builder.AddMarkupContent(10, "<td></td>\r\n                                        ");
            builder.OpenElement(11, "td");
            builder.AddAttribute(12, "class", "d-flex justify-content-end");
            builder.OpenComponent<FluentButton>(13);
            builder.AddComponentParameter(14, "Disabled", _isBusy);
            builder.AddComponentParameter(15, "Appearance", Appearance.Accent);
            // The EditForm has no submit handler here, so this click handler is what starts the
            // password change.
            builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ChangePassword));
            builder.AddAttribute(17, "ChildContent", (RenderFragment)(buttonBuilder => buttonBuilder.AddContent(0, " Submit ")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // These four closes end the td, tr, table and fieldset. The overlay below sits after
            // the fieldset but still inside the form.
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n                            \r\n                            ");
            builder.OpenComponent<FluentOverlay>(19);
            // The overlay cannot be dismissed by the user. It shows only while _isBusy is true,
            // and VisibleChanged writes back so the flag and the overlay stay in step.
            builder.AddComponentParameter(20, "Dismissable", false);
            builder.AddComponentParameter(21, "Opacity", 0.4);
            builder.AddComponentParameter(22, "Visible", _isBusy);
            builder.AddComponentParameter(23, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isBusy = value));
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(overlayBuilder =>
            {
                overlayBuilder.OpenComponent<FluentProgressRing>(0);
                overlayBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Called three times, with sequences 3, 5 and 7. Each call opens its own region, so the
        /// row's internal numbers 0 to 8 repeat without clashing.
        /// </summary>
        private void RenderPasswordRow(RenderTreeBuilder builder, int sequence, string label, string value,
            Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "tr");
            builder.AddMarkupContent(1, "<td>" + label + "</td>\r\n                                        ");
            builder.OpenElement(2, "td");
            builder.OpenComponent<FluentTextField>(3);
            builder.AddComponentParameter(4, "TextFieldType", TextFieldType.Password);
            builder.AddComponentParameter(5, "Class", "w-100");
            builder.AddComponentParameter(6, "Value", value);
            // The callback is created with this component as its receiver, so each ValueChanged
            // both stores the text through setValue and re-renders ManageProfile.
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(8, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Because this method returns void, the click callback treats it as finished at its first
        /// await, and the framework's automatic re-render happens then. The StateHasChanged in the
        /// finally block is what shows the reset form and the re-enabled button.
        /// </summary>
        private async void ChangePassword()
        {
            // This is an ordinal string comparison. For example, "abc" against "abd" shows the
            // danger message and returns before the service call and before _isBusy changes. Two
            // null fields compare equal and pass through.
            if (PasswordRequest.NewPassword != PasswordRequest.ConfirmedPassword)
            {
                js.ShowNotification(JSRuntimeExtensions.NotificationType.Danger, "Your new passwords did not match!");
                return;
            }

            try
            {
                _isBusy = true;
                var result = await _userService.ChangePassword(PasswordRequest);

                // Only a non-null UserDto counts as success. A null result shows no message and
                // leaves the form filled in.
                if (result is not null)
                {
                    js.ShowNotification(JSRuntimeExtensions.NotificationType.Success, "Password was successfully changed!");
                    PasswordRequest = new();
                }
            }
            catch (Exception e)
            {
                // Any exception from the service is shown as its message text, and the form keeps
                // its values.
                js.ShowNotification(JSRuntimeExtensions.NotificationType.Danger, e.Message);
            }
            finally
            {
                // Runs after success, a null result and failure alike, so the button is re-enabled
                // once the call completes.
                _isBusy = false; 
                StateHasChanged();
            }
        }
    }
}
