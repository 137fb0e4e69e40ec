/*
 * Renders a lead-management portal page directly through a RenderTreeBuilder: a searchable lead
 * list on the left, the selected lead's company and contact fields on the right, and activity-log
 * and comment components keyed by that lead's id. After the first render it loads all leads from
 * the analytic service. If the route Id parses as an integer, it then selects the matching lead
 * and fetches that lead's web activities. Clicking a row sets selectedLead, recomputes the
 * same-company peers and refetches activities. The list is filtered at render time from searchKey,
 * which the search box updates on every keystroke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Pages.Portal.Components;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Pages.Portal;

/// <summary>
/// The Id segment is optional; on the bare route no lead is preselected and the detail panels show
/// an empty lead.
/// </summary>
[Route("/launch/account/lead")]
[Route("/launch/account/lead/{Id}")]
[Layout(typeof(Layout.PortalLayout))]
public class LeadActivityPage : ComponentBase
{
    [Inject] private Services.Interface.IAnalyticService _analyticService { get; set; }
    [Inject] private Microsoft.JSInterop.IJSRuntime _js { get; set; }
    [Parameter] public string Id { get; set; }




    /// <summary>
    /// Full lead set, replaced wholesale by LoadLeads; the search filter only reads it, so clearing
    /// the search restores every row.
    /// </summary>
    private List<CustomerDto> leads = new List<CustomerDto>();
    /// <summary>
    /// Leads sharing the selected lead's company, including that lead itself; only SelectLead fills
    /// it, so a lead chosen through the route Id shows no peer badge.
    /// </summary>
    private List<CustomerDto> leadPeers = new List<CustomerDto>();

    /// <summary>
    /// Result of the most recent GetWebActivities call for the selected lead; it is reset to empty
    /// before each fetch.
    /// </summary>
    private List<CustomerWebActivityDto> leadWebActivities = new List<CustomerWebActivityDto>();

    /// <summary>
    /// An empty key matches every lead, because Contains with an empty string is true.
    /// </summary>
    private string searchKey { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty DTO rather than null, so rendering can read its properties before any
    /// lead is chosen.
    /// </summary>
    private CustomerDto selectedLead = new CustomerDto();

    /// <summary>
    /// Starts true so the overlay covers the list from the first render until LoadLeads finishes.
    /// </summary>
    private bool _loadingLeadBusy = true;

    /// <summary>
    /// Sequence numbers are fixed constants per call site, because Blazor's diffing matches frames
    /// by them across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "ZallaTor - Lead")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "<h3 class=\"mb-4\">Manage leads</h3>\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-md-3");
        builder.OpenComponent<FluentCard>(8);
        builder.AddAttribute(9, "Class", "p-0 pt-2");
        builder.AddAttribute(10, "Style", "height:auto");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)RenderLeadList);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "col");

        // A disabled fieldset disables every nested input, so the detail fields are display-only
        // and their setters do not receive user edits.
        builder.OpenElement(14, "fieldset");
        builder.AddAttribute(15, "disabled", true);
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "row");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "col-md-5");
        builder.OpenElement(20, "div");
        builder.OpenComponent<FluentCard>(21);
        builder.AddAttribute(22, "Class", "p-3");
        builder.AddAttribute(23, "ChildContent", (RenderFragment)RenderCompanyDetails);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "col-md-7");
        builder.OpenElement(26, "div");
        builder.OpenComponent<FluentCard>(27);
        builder.AddAttribute(28, "Class", "p-3");
        builder.AddAttribute(29, "ChildContent", (RenderFragment)RenderContactDetails);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "row mt-3");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "col-12 col-md-12 col-lg-12");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "row");

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "col");
        builder.OpenComponent<ActivityLogComponent>(38);
        builder.AddAttribute(39, "ShowFileName", true);
        // A missing CustomerId is passed as 0, which is what the child components receive before
        // any lead is selected.
        builder.AddAttribute(40, "LeadId", selectedLead.CustomerId ?? 0);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "col-3");
        builder.OpenComponent<CommentComponent>(43);
        builder.AddAttribute(44, "CustomerId", selectedLead.CustomerId ?? 0);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderLeadList(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column restHeight");

        builder.OpenElement(2, "div");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-sm-inline-block w-100");
        builder.AddMarkupContent(5, "<div class=\"card-header p-2\"><h5 class=\"card-title mb-0\">Search leads:</h5></div>");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "p-1");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "input-group input-group-navbar");
        builder.AddAttribute(10, "style", "border: 1px solid #ececec; border-bottom: 3px solid #bcbcbc");
        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "text");
        // The oninput handler updates searchKey on every keystroke, so the list re-filters while
        // typing rather than waiting for blur.
        builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, SearchValueChanged));
        builder.AddAttribute(14, "class", "form-control text-black");
        builder.AddAttribute(15, "placeholder", "");
        builder.AddAttribute(16, "aria-label", "Search");
        builder.AddAttribute(17, "value", BindConverter.FormatValue(searchKey));
        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => searchKey = value, searchKey));
        // Tells the renderer that the element itself changes "value", so the next diff does not
        // overwrite what the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(19, "<button class=\"btn\" type=\"button\"><i class=\"align-middle fas fa-fw fa-search\"></i></button>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "flex-grow-1");
        builder.AddAttribute(22, "style", "overflow-y:auto");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "pt-0");
        builder.OpenElement(25, "table");
        builder.AddAttribute(26, "class", "table table-sm table-striped table-hover");
        builder.OpenElement(27, "tbody");

        // Case-insensitive substring match on company, first or last name, sorted by company; for
        // example, key "ac" keeps Company "ACME" and FirstName "Jack".
        var filteredLeads = leads
            .Where(x => x.Company.ToLower().Contains(searchKey.ToLower())
                        || x.FirstName.ToLower().Contains(searchKey.ToLower())
                        || x.LastName.ToLower().Contains(searchKey.ToLower()))
            .OrderBy(x => x.Company)
            .ToList();

        // Each iteration captures its own lead in the click lambda, so every row selects the lead
        // it displays.
        foreach (var lead in filteredLeads)
        {
            builder.OpenElement(28, "tr");
            builder.OpenElement(29, "td");
            builder.AddAttribute(30, "class", "p-1 ps-3 cursor-pointer");
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectLead(lead)));
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "text-info text-sm");
            builder.AddAttribute(34, "style", "font-weight:500");
            builder.AddContent(35, lead.Company);
            builder.CloseElement();
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "text-black text-sm");
            builder.AddContent(38, lead.FirstName);
            builder.AddContent(39, " ");
            builder.AddContent(40, lead.LastName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // A non-dismissable overlay with a progress ring covers the list while leads are loading.
        builder.OpenComponent<FluentOverlay>(41);
        builder.AddAttribute(42, "Dismissable", false);
        builder.AddAttribute(43, "Opacity", 0.4);
        builder.AddAttribute(44, "Visible", _loadingLeadBusy);
        // Writes overlay visibility changes back into the busy flag so both stay in sync.
        builder.AddAttribute(45, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _loadingLeadBusy = value));
        builder.AddAttribute(46, "ChildContent", (RenderFragment)(overlay =>
        {
            overlay.OpenComponent<FluentProgressRing>(47);
            overlay.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderCompanyDetails(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card-header pb-2");
        builder.OpenElement(2, "h5");
        builder.AddAttribute(3, "class", "card-title mb-0");
        builder.AddContent(4, "Lead company details:");
        // The badge appears only when another lead shares the company (Count above 1, since the
        // lead itself is counted); with 3 peers it reads "3 Leads found".
        if (leadPeers.Count > 1)
        {
            builder.OpenElement(5, "span");
            // Clicking the badge puts the company name into the search box, narrowing the list to
            // leads whose fields contain that text.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => searchKey = selectedLead.Company ?? string.Empty));
            builder.AddAttribute(7, "class", "badge cursor-pointer badge-subtle-danger");
            builder.AddContent(8, leadPeers.Count);
            builder.AddContent(9, " Leads found");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "row");
        // Each field gets its own outer sequence number, and the region inside RenderTextField
        // isolates its inner numbers.
        RenderTextField(builder, 12, "col-12", "Company:", selectedLead.Company, value => selectedLead.Company = value);
        RenderTextField(builder, 13, "col-md-8", "Country:", selectedLead.CountryName, value => selectedLead.CountryName = value);
        RenderTextField(builder, 14, "col-4", "Country Code:", selectedLead.CountryCode, value => selectedLead.CountryCode = value);
        RenderTextField(builder, 15, "col-8", "State:", selectedLead.StateName, value => selectedLead.StateName = value);
        RenderTextField(builder, 16, "col-4", "State Code:", selectedLead.StateCode, value => selectedLead.StateCode = value);
        RenderTextField(builder, 17, "col-8", "City:", selectedLead.City, value => selectedLead.City = value);
        RenderTextField(builder, 18, "col-4", "Zip Postal Code:", selectedLead.ZipPostalCode, value => selectedLead.ZipPostalCode = value);
        builder.CloseElement();
    }

    private void RenderContactDetails(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"card-header pb-2\"><h5 class=\"card-title mb-0\">Lead contact details</h5></div>");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "row ");
        RenderTextField(builder, 3, "col-6", "First name:", selectedLead.FirstName, value => selectedLead.FirstName = value);
        RenderTextField(builder, 4, "col-md-6", "Last name:", selectedLead.LastName, value => selectedLead.LastName = value);
        RenderTextField(builder, 5, "col-12", "Email address:", selectedLead.Email, value => selectedLead.Email = value);
        // Static markup with no binding, so the phone input is not tied to the lead and shows
        // nothing from it.
        builder.AddMarkupContent(6, "<div class=\"col-6\">\r\n    Phone number:\r\n    <input type=\"text\" class=\"form-control text-black\"></div>\r\n<div class=\"col-6\"></div>");
        // T is inferred from CreatedDate's type; BindConverter formats it for display, and the
        // binder parses text back to that type.
        RenderTextField(builder, 7, "col-6", "Date Created:", selectedLead.CreatedDate, value => selectedLead.CreatedDate = value);
        builder.CloseElement();
    }

    /// <summary>
    /// OpenRegion starts a separate sequence space, so the inner numbers 0–7 can repeat on every
    /// call without clashing with the caller's or each other's frames.
    /// </summary>
    private void RenderTextField<T>(RenderTreeBuilder builder, int sequence, string columnClass, string label, T value, Action<T> setter)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);
        builder.AddContent(2, label);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "text");
        builder.AddAttribute(5, "class", "form-control text-black");
        builder.AddAttribute(6, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Loading runs only once, after the first render, when JS interop is available for error
    /// messages. LoadLeads must finish before ShowLeadByCustomerId, because the latter searches
    /// leads.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadLeads();
            await ShowLeadByCustomerId();
            StateHasChanged();
        }
    }

    /// <summary>
    /// A null result becomes an empty list. On an exception the message is shown via JS and leads
    /// keeps its previous value; the finally block always clears the busy flag.
    /// </summary>
    private async Task LoadLeads()
    {
        try
        {
            _loadingLeadBusy = true;
            var loadedLeads = await _analyticService.GetLeads();
            if (loadedLeads is not null)
            {
                leads = loadedLeads;
            }
            else
            {
                leads = new List<CustomerDto>();
            }
        }
        catch (Exception e)
        {
            _js.ShowError(e.Message);
        }
        finally
        {
            _loadingLeadBusy = false;
        }

        // Re-renders so the overlay hides and the loaded rows appear.
        StateHasChanged();
    }

    private async Task ShowLeadByCustomerId()
    {
        // The method stops for a missing or non-numeric Id: "abc" returns here, while "42"
        // proceeds with customerId 42.
        if (string.IsNullOrEmpty(Id)) return;
        bool isParsed = int.TryParse(Id, out int customerId);

        if (!isParsed) return;

        // When no lead has that id, a fresh empty DTO is used; its null CustomerId then skips the
        // activity fetch.
        selectedLead = leads.Where(x => x.CustomerId == customerId).FirstOrDefault() ?? new CustomerDto();

        if (selectedLead.CustomerId is not null)
        {
            await GetWebActivities();
        }
    }

    /// <summary>
    /// Returns void because the row's click callback wraps it in a plain lambda. The click handler
    /// therefore completes before the fetch does, and the post-fetch re-render comes from the
    /// StateHasChanged inside GetWebActivities.
    /// </summary>
    private async void SelectLead(CustomerDto lead)
    {
        selectedLead = lead;
        // Peers are matched by exact company string, unlike the case-insensitive search filter.
        leadPeers = leads.Where(x => x.Company == lead.Company).ToList();
        await GetWebActivities();
    }

    /// <summary>
    /// True only while GetWebActivities is awaiting the service.
    /// </summary>
    bool _loadingWebActivities = false;

    private void SearchValueChanged(ChangeEventArgs value)
    {
        // A null event value becomes an empty key, which shows all leads.
        searchKey = value.Value?.ToString() ?? string.Empty;
    }

    private async Task GetWebActivities()
    {
        // The list is cleared first, so if the call throws, the previous lead's activities are not
        // left in place.
        leadWebActivities = new List<CustomerWebActivityDto>();
        _loadingWebActivities = true;
        try
        {
            // A missing CustomerId is requested as id 0.
            var webActivities = await _analyticService.GetLeadsWebActivities(selectedLead.CustomerId ?? 0);
            if (webActivities is not null)
            {
                leadWebActivities = webActivities;
            }
            else
            {
                leadWebActivities = new List<CustomerWebActivityDto>();
            }
        }
        catch (Exception e)
        {
            _js.ShowError(e.Message);
        }
        finally
        {
            _loadingWebActivities = false;
        }

        StateHasChanged();
    }
}
