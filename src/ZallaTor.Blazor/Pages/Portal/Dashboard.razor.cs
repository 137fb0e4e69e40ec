/*
 * Builds the portal dashboard page by hand through a RenderTreeBuilder. It shows a welcome card,
 * lead and activity statistic cards, a grid of recently active leads and, below them, either a
 * detail panel for one chosen lead or a company mapping component. After the first render, and
 * again on each Refresh click, LoadLeads fetches the leads and the statistics from the analytic
 * service, stores them in fields and asks for a re-render. The grid's Detail button sets the
 * chosen lead id, which switches the lower section to that lead's activity log and comments until
 * the view is closed or the data is reloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Blazor;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Layout;
using ZallaTor.Blazor.Pages.Portal.Components;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Shared;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Enums;

namespace ZallaTor.Blazor.Pages.Portal;

/// <summary>
/// Routed page that renders inside PortalLayout, so the user profile cascades down from the layout
/// or one of its ancestors.
/// </summary>
[Route("/launch/dashboard")]
[Layout(typeof(PortalLayout))]
public class Dashboard : ComponentBase
{
    [Inject] NavigationManager _nav { get; set; }
    [Inject] IJSRuntime _jsruntime { get; set; }
    [Inject] ICompanyService _companyService { get; set; }
    [Inject] IMarketAreaService _marketAreaService { get; set; }
    [Inject] IAnalyticService _analyticService { get; set; }

    /// <summary>
    /// Cascaded under the name "user-profile"; it may be null, and each use reads it through the
    /// null-conditional operator.
    /// </summary>
    [CascadingParameter(Name = "user-profile")] UserDto profile { get; set; }

    /// <summary>
    /// Lead rows for the grid and for the Total Leads card; LoadLeads replaces this list and never
    /// sets it to null.
    /// </summary>
    List<CustomerDto> recentActivityLeads = new List<CustomerDto>();
    /// <summary>
    /// Holds the counts and percentage variances shown in the cards; starts as an empty instance so
    /// the first render has values to show before any data arrives.
    /// </summary>
    DashboardStatisticsDto statistics = new DashboardStatisticsDto();
    /// <summary>
    /// Set by the component reference capture on the DxGrid during rendering; LoadLeads uses it to
    /// fit the column widths after data arrives.
    /// </summary>
    private IGrid Grid;

    /// <summary>
    /// Drives the Visible parameter of the loading panel that blocks the grid while data is being
    /// fetched.
    /// </summary>
    private bool _isBusy = false;

    /// <summary>
    /// Id of the lead whose detail panel is open; 0 means no panel, and the lower section then
    /// falls back to the company mapping component.
    /// </summary>
    private int _editCustomerId = 0;

    /// <summary>
    /// Sequence numbers passed to the builder are fixed per source position and must stay unique
    /// and constant, because Blazor diffs successive renders by them; a new element needs its own
    /// new number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "ZallaTor - Dashboard")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "container-fluid p-0");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row mb-2 mb-xl-3");
        builder.AddMarkupContent(8, "<div class=\"col-auto d-sm-block\"><h3> Dashboard </h3></div>\r\n\r\n        ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "col-auto ms-auto text-end mt-n1");
        builder.AddMarkupContent(11, "<div class=\"dropdown me-2 d-none d-inline-block position-relative\"><a class=\"btn btn-light bg-white shadow-sm dropdown-toggle\" href=\"#\" data-bs-toggle=\"dropdown\" data-bs-display=\"static\"><i class=\"align-middle far fa-fw fa-calendar-alt mt-n1\"></i> Today\r\n                </a>\r\n\r\n                <div class=\"dropdown-menu dropdown-menu-end\"><h6 class=\"dropdown-header\">Settings</h6>\r\n                    <a class=\"dropdown-item\" href=\"#\">Action</a>\r\n                    <a class=\"dropdown-item\" href=\"#\">Another action</a>\r\n                    <a class=\"dropdown-item\" href=\"#\">Something else here</a>\r\n                    <div class=\"dropdown-divider\"></div>\r\n                    <a class=\"dropdown-item\" href=\"#\">Separated link</a></div></div>\r\n            ");
        builder.OpenElement(12, "div");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "btn btn-primary shadow-sm");
        // The Refresh button reruns the same load as the first render, which also closes any open
        // lead detail panel.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadLeads));
        builder.AddMarkupContent(16, "<i class=\"align-middle me-2 fas fa-fw fa-cloud-download-alt\"></i>\r\n                    Refresh\r\n                ");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n\r\n    ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "row");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-lg-6 col-xl-5 d-flex");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "w-100");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "row");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "col-sm-6 col-lg-12 col-xxl-6 d-flex");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "card illustration flex-fill");
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "card-body p-0 d-flex flex-fill");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "row g-0 w-100");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "col-6");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "illustration-text p-3 m-1");
        builder.OpenElement(38, "h4");
        builder.AddAttribute(39, "class", "illustration-text");
        builder.AddContent(40, "Welcome ");
        // With a null profile the heading reads "Welcome !", because AddContent renders a null
        // string as nothing.
        builder.AddContent(41, profile?.FirstName);
        builder.AddContent(42, "!");
        builder.CloseElement();
        builder.AddMarkupContent(43, "\r\n                                            <p class=\"mb-0\"></p>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n                                    ");
        builder.AddMarkupContent(45, "<div class=\"col-6 align-self-end text-end\"><img src=\"img/illustrations/searching.png\" alt=\"Searching\" class=\"img-fluid illustration-img\"></div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(46, "\r\n                    ");

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "col-sm-6 col-lg-12 col-xxl-6 d-flex pb-4");
        builder.OpenComponent<FluentCard>(49);
        builder.AddComponentParameter(50, "Class", "flex-fill");
        builder.AddAttribute(51, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenElement(52, "div");
            cardBuilder.AddAttribute(53, "class", "card-body");
            cardBuilder.AddMarkupContent(54, "<div class=\"row\"><div class=\"col mt-0\"><h5 class=\"card-title\">Weekly Leads Activities</h5></div>\r\n\r\n                                    <div class=\"col-auto\"><div class=\"stat stat-sm\"><i class=\"far fa-fw fa-user\"></i></div></div></div>\r\n                                ");
            cardBuilder.OpenElement(55, "span");
            cardBuilder.AddAttribute(56, "class", "h1 d-inline-block mt-1 mb-4");
            // The badge is green only for a strictly positive variance; a variance of 0 or below
            // gets the danger style, so 0 shows as red "0% ".
            cardBuilder.AddContent(57, statistics.WeeklyLeadsKnownCount);
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(58, "\r\n                                ");
            cardBuilder.OpenElement(59, "div");
            cardBuilder.AddAttribute(60, "class", "mb-0");
            cardBuilder.OpenElement(61, "span");
            cardBuilder.AddAttribute(62, "class", "badge " + (statistics.LeadsActivityVariance > 0 ? "badge-subtle-success" : "badge-subtle-danger") + " me-2");
            cardBuilder.AddContent(63, statistics.LeadsActivityVariance);
            cardBuilder.AddContent(64, "% ");
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(65, "\r\n                                    ");
            cardBuilder.OpenElement(66, "span");
            cardBuilder.AddAttribute(67, "class", "text-muted");
            cardBuilder.AddContent(68, statistics.WeeklyLeadsLastWeekCount);
            cardBuilder.AddContent(69, " Lead(s) last week");
            cardBuilder.CloseElement();
            cardBuilder.CloseElement();
            cardBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n                ");

        // This row is hidden on large screens and shown again from the xxl breakpoint, so the
        // Total Leads and Monthly Activity cards appear only on smaller and extra large layouts.
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "row d-lg-none d-xxl-flex");
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "col-sm-6 col-lg-12 col-xxl-6 d-flex");
        builder.OpenComponent<FluentCard>(75);
        builder.AddComponentParameter(76, "Class", "flex-fill");
        builder.AddAttribute(77, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenElement(78, "div");
            cardBuilder.AddAttribute(79, "class", "card-body");
            cardBuilder.AddMarkupContent(80, "<div class=\"row\"><div class=\"col mt-0\"><h5 class=\"card-title\">Total Leads</h5></div>\r\n\r\n                                    <div class=\"col-auto\"><div class=\"stat stat-sm\"><i class=\"fas fa-fw fa-users\"></i></div></div></div>\r\n                                ");
            cardBuilder.OpenElement(81, "span");
            cardBuilder.AddAttribute(82, "class", "h1 d-inline-block mt-1 mb-4");
            // Counts the lead rows loaded for the grid, so the figure matches the number of grid
            // rows rather than a separate statistic.
            cardBuilder.AddContent(83, recentActivityLeads.Count());
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(84, "\r\n                                ");
            // The "+100.00%" badge and its caption are fixed markup and do not change with the
            // data.
            cardBuilder.AddMarkupContent(85, "<div class=\"mb-0\"><span class=\"badge badge-subtle-success me-2\"> +100.00% </span>\r\n                                    <span class=\"text-muted\">Since last year</span></div>");
            cardBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(86, "\r\n                    ");

        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "col-sm-6 col-lg-12 col-xxl-6 d-flex");
        builder.OpenComponent<FluentCard>(89);
        builder.AddAttribute(90, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenElement(91, "div");
            cardBuilder.AddAttribute(92, "class", "card-body");
            cardBuilder.AddMarkupContent(93, "<div class=\"row\"><div class=\"col mt-0\"><h5 class=\"card-title\">Monthly Activity</h5></div>\r\n\r\n                                    <div class=\"col-auto\"><div class=\"stat stat-sm\"><i class=\"far fa-fw fa-calendar-alt\"></i></div></div></div>\r\n                                ");
            cardBuilder.OpenElement(94, "span");
            cardBuilder.AddAttribute(95, "class", "h1 d-inline-block mt-1 mb-4");
            cardBuilder.AddContent(96, statistics.CurrentMonthActivitiesKnownCount);
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(97, "\r\n                                ");
            cardBuilder.OpenElement(98, "span");
            cardBuilder.AddAttribute(99, "class", "text-muted text-sm ps-2");
            cardBuilder.AddContent(100, "(");
            cardBuilder.AddContent(101, statistics.LastMonthActivitiesKnownCount);
            cardBuilder.AddContent(102, " Last Month)");
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(103, "\r\n                                ");
            cardBuilder.OpenElement(104, "div");
            cardBuilder.AddAttribute(105, "class", "mb-0");
            cardBuilder.OpenElement(106, "span");
            // Uses the same rule as the weekly badge: green only when the monthly variance is
            // above 0.
            cardBuilder.AddAttribute(107, "class", "badge " + (statistics.MonthlyActivityVariance > 0 ? "badge-subtle-success" : "badge-subtle-danger") + " me-2");
            cardBuilder.AddContent(108, statistics.MonthlyActivityVariance);
            cardBuilder.AddContent(109, "% ");
            cardBuilder.CloseElement();
            cardBuilder.AddMarkupContent(110, "\r\n                                    ");
            cardBuilder.AddMarkupContent(111, "<span class=\"text-muted\">Since last month</span>");
            cardBuilder.CloseElement();
            cardBuilder.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(112, "\r\n\r\n        ");

        builder.OpenElement(113, "div");
        builder.AddAttribute(114, "class", "col-lg-6 col-xl-7");
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "flex-fill w-100");
        builder.AddMarkupContent(117, "<h5 class=\"mb-0 ps-2\">Recent active leads</h5>\r\n                ");
        builder.OpenElement(118, "div");
        builder.AddAttribute(119, "class", "pt-2");
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "id", "world_map");
        // The panel covers the grid and blocks input while _isBusy is true; it has no indicator
        // area and shows only the text.
        builder.OpenComponent<DxLoadingPanel>(122);
        builder.AddComponentParameter(123, "IsContentBlocked", true);
        builder.AddComponentParameter(124, "ApplyBackgroundShading", true);
        builder.AddComponentParameter(125, "IndicatorAreaVisible", false);
        builder.AddComponentParameter(126, "Text", "Fetching Data...");
        builder.AddComponentParameter(127, "Visible", _isBusy);
        // Two-way binding, so if the panel changes its own visibility the busy flag follows.
        builder.AddComponentParameter(128, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isBusy = value));
        builder.AddAttribute(129, "ChildContent", (RenderFragment)(panelBuilder =>
        {
            panelBuilder.OpenComponent<DxGrid>(130);
            panelBuilder.AddComponentParameter(131, "CssClass", "hightlight-selected-row");
            // Re-sorted on each render with the most recent activity first, so rows with a null
            // activity time follow the dated ones.
            panelBuilder.AddComponentParameter(132, "Data", recentActivityLeads.OrderByDescending(x => x.RecentActivityDateTime));
            panelBuilder.AddComponentParameter(133, "AutoExpandAllGroupRows", true);
            panelBuilder.AddComponentParameter(134, "AllowSelectRowByClick", true);
            panelBuilder.AddComponentParameter(135, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
            panelBuilder.AddComponentParameter(136, "ColumnResizeMode", GridColumnResizeMode.NextColumn);
            // Six leads per grid page; further leads go to later pages.
            panelBuilder.AddComponentParameter(137, "PageSize", 6);
            panelBuilder.AddComponentParameter(138, "TextWrapEnabled", false);
            panelBuilder.AddComponentParameter(139, "HighlightRowOnHover", true);
            panelBuilder.AddAttribute(140, "Columns", (RenderFragment)(columnsBuilder =>
            {
                columnsBuilder.OpenComponent<DxGridDataColumn>(141);
                columnsBuilder.AddComponentParameter(142, "FieldName", "Company");
                columnsBuilder.AddComponentParameter(143, "Caption", "Company");
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(144, "\r\n                                    ");
                columnsBuilder.OpenComponent<DxGridDataColumn>(145);
                columnsBuilder.AddComponentParameter(146, "FieldName", "FirstName");
                columnsBuilder.AddComponentParameter(147, "Caption", "Firstname");
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(148, "\r\n                                    ");
                columnsBuilder.OpenComponent<DxGridDataColumn>(149);
                columnsBuilder.AddComponentParameter(150, "FieldName", "LastName");
                columnsBuilder.AddComponentParameter(151, "Caption", "Lastname");
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(152, "\r\n                                    ");
                columnsBuilder.OpenComponent<DxGridDataColumn>(153);
                columnsBuilder.AddComponentParameter(154, "FieldName", "Email");
                columnsBuilder.AddComponentParameter(155, "Caption", "Email Address");
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(156, "\r\n                                    ");
                columnsBuilder.OpenComponent<DxGridDataColumn>(157);
                columnsBuilder.AddComponentParameter(158, "FieldName", "RecentActivityDateTime");
                columnsBuilder.AddComponentParameter(159, "Caption", "Recent Activity");
                columnsBuilder.AddComponentParameter(160, "Width", "120px");
                columnsBuilder.AddAttribute(161, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cellBuilder =>
                {
                    // The cell value is read as a nullable DateTime, so an empty activity time
                    // renders an empty cell instead of calling the formatter.
                    cellBuilder.AddContent(162, ((DateTime?)context.Value)?.UI_FormatDate());
                }));
                columnsBuilder.CloseComponent();
                columnsBuilder.AddMarkupContent(163, "\r\n                                    ");
                columnsBuilder.OpenComponent<DxGridDataColumn>(164);
                columnsBuilder.AddComponentParameter(165, "FieldName", "CustomerId");
                columnsBuilder.AddComponentParameter(166, "Caption", " ");
                columnsBuilder.AddComponentParameter(167, "Width", "75px");
                columnsBuilder.AddComponentParameter(168, "MinWidth", 60);
                columnsBuilder.AddComponentParameter(169, "TextAlignment", GridTextAlignment.Center);
                columnsBuilder.AddAttribute(170, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cellBuilder =>
                {
                    cellBuilder.OpenElement(171, "button");
                    // The CustomerId cell value is unboxed to int and passed on; clicking only
                    // sets the id, and the event callback triggers the re-render that opens the
                    // detail panel.
                    cellBuilder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowLeadDetail((int)context.Value)));
                    cellBuilder.AddAttribute(173, "class", "btn btn-sm btn-secondary");
                    cellBuilder.AddContent(174, "Detail");
                    cellBuilder.CloseElement();
                }));
                columnsBuilder.CloseComponent();
            }));
            // Stores the rendered DxGrid in Grid; the reference exists only after this render has
            // been applied, which is why loading waits for OnAfterRenderAsync.
            panelBuilder.AddComponentReferenceCapture(175, value => Grid = (DxGrid)value);
            panelBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // A chosen lead wins over the company mapping section; both sit inside the outer row as
        // full-width columns.
        if (_editCustomerId > 0)
        {
            builder.OpenElement(176, "div");
            builder.AddAttribute(177, "class", "col-12 mt-3");
            builder.OpenComponent<FluentCard>(178);
            builder.AddComponentParameter(179, "Class", "p-2");
            builder.AddAttribute(180, "ChildContent", (RenderFragment)(cardBuilder =>
            {
                cardBuilder.OpenElement(181, "div");
                cardBuilder.AddAttribute(182, "class", "row");
                cardBuilder.OpenElement(183, "div");
                cardBuilder.AddAttribute(184, "class", "col-12 col-lg-9");
                // The activity log is scoped to the chosen lead through LeadId and shows file
                // names and a lead name column.
                cardBuilder.OpenComponent<ActivityLogComponent>(185);
                cardBuilder.AddComponentParameter(186, "Title", "Recent lead activities");
                cardBuilder.AddComponentParameter(187, "ShowFileName", true);
                cardBuilder.AddComponentParameter(188, "ShowLeadNameColumn", true);
                cardBuilder.AddComponentParameter(189, "LeadId", _editCustomerId);
                cardBuilder.CloseComponent();
                cardBuilder.CloseElement();
                cardBuilder.AddMarkupContent(190, "\r\n                        ");
                cardBuilder.OpenElement(191, "div");
                cardBuilder.AddAttribute(192, "class", "col-12 col-lg-3");
                cardBuilder.OpenElement(193, "div");
                cardBuilder.AddAttribute(194, "class", "text-end");
                cardBuilder.OpenComponent<DxButton>(195);
                cardBuilder.AddComponentParameter(196, "SizeMode", SizeMode.Small);
                // Closing resets the chosen id to 0, which brings back the company mapping section
                // on the next render for users who are not manufacturers.
                cardBuilder.AddComponentParameter(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideLeadDetail));
                cardBuilder.AddAttribute(198, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddContent(199, "close view");
                }));
                cardBuilder.CloseComponent();
                cardBuilder.CloseElement();
                cardBuilder.AddMarkupContent(200, "\r\n                            ");
                // The comment panel receives the same id, as CustomerId, so both panels describe
                // the same lead.
                cardBuilder.OpenComponent<CommentComponent>(201);
                cardBuilder.AddComponentParameter(202, "CustomerId", _editCustomerId);
                cardBuilder.CloseComponent();
                cardBuilder.CloseElement();
                cardBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (profile?.RoleId != RoleIds.All[RoleEnums.MANUFACTURER])
        {
            // Reached only with no lead chosen and a role id that differs from the manufacturer
            // entry in RoleIds.All; manufacturers see nothing in this section.
            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "col-lg-12 mt-3");
            builder.OpenComponent<DashboardCompanyMappingComponent>(205);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Closes the outer row and then the container-fluid div opened at the top of the page.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Loading happens here rather than in OnInitializedAsync so that the grid reference has been
    /// captured by the first render before AutoFitColumnWidths is called.
    /// </summary>
    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadLeads();
        }
    }

    /// <summary>
    /// Resets both data fields to empty objects, so if a fetch then fails the page shows empty
    /// values rather than the previous load.
    /// </summary>
    private async Task ClearDashboard()
    {
        recentActivityLeads = new List<CustomerDto>();
        statistics = new DashboardStatisticsDto();
        // Awaits an already completed task, so the method finishes synchronously.
        await Task.CompletedTask;
    }

    /// <summary>
    /// Shared by the first render and the Refresh button. It marks the page busy, clears old data,
    /// fetches leads and then statistics one after the other, fits the grid columns, and
    /// re-renders. Any exception is shown through the JS runtime and leaves whatever was assigned
    /// before it.
    /// </summary>
    private async Task LoadLeads()
    {
        _isBusy = true;
        // Renders the loading panel at once, before the first await, so it is visible while the
        // service calls run.
        StateHasChanged();

        try
        {
            // Each reload closes an open lead detail panel.
            _editCustomerId = 0;

            await ClearDashboard();

            // A null result from the service becomes an empty list, so the grid and the Total
            // Leads count always get a non-null collection.
            recentActivityLeads = await _analyticService.GetLeads() ?? new List<CustomerDto>();

            // Fetched after the leads; if the leads call throws, this call is skipped and the
            // statistics stay at the empty values set by ClearDashboard.
            statistics = await _analyticService.GetDashboardStatistics() ?? new DashboardStatisticsDto();

            // Fits the columns to the content as rendered at this point.
            Grid.AutoFitColumnWidths();
        }
        catch (Exception e)
        {
            // Only the message text is shown to the user; the exception is not rethrown, so the
            // page stays usable and can be refreshed again.
            _jsruntime.ShowError(e.Message);
        }
        finally
        {
            // Clears the busy flag whether the load succeeded or failed.
            _isBusy = false;
        }

        // Runs after both success and a caught failure, so the new data or the cleared state, and
        // the hidden loading panel, appear together.
        StateHasChanged();
    }

    /// <summary>
    /// A null id maps to 0, which closes the detail panel as if nothing was selected.
    /// </summary>
    private void ShowLeadDetail(int? leadId)
    {
        _editCustomerId = leadId ?? 0;
    }

    /// <summary>
    /// Called by the close view button; the following render shows the company mapping section
    /// again when the role allows it.
    /// </summary>
    private void HideLeadDetail()
    {
        _editCustomerId = 0;
    }
}
