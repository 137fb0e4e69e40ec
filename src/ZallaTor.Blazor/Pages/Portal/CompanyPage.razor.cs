/*
 * Renders a company-management page by hand in BuildRenderTree. The left card lists companies,
 * filtered as the user types. The right side shows the company chosen by the route's companyId:
 * editable address fields, a mapping component, its leads grid, its team with a user search for
 * adding members, and activity and comment panels. On first render the page loads market areas,
 * then companies, registers the "add" action button and calls OnParametersSet. OnParametersSet
 * clears the selection and, when companyId parses to a Guid found in the loaded list, hands that
 * company to EditCompany, which fetches leads and then team members. Lead and team replies are
 * applied only while the requested id still equals _selectedCompanyId, so a late reply for an
 * earlier selection is dropped.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Layout;
using ZallaTor.Blazor.Pages.Portal.Components;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Pages.Portal;

/// <summary>
/// Without a companyId the page shows the list and an empty detail area; each list row's "edit"
/// link navigates to the second route, which sets companyId and runs OnParametersSet again.
/// </summary>
[Layout(typeof(PortalLayout))]
[Route("/launch/account")]
[Route("/launch/account/{companyId}")]
public class CompanyPage : ComponentBase
{
    /// <summary>
    /// Sorted by Name in LoadCompany and empty until the first render finishes loading, so any
    /// lookup in OnParametersSet before then finds nothing.
    /// </summary>
    private List<CompanyDto> companies { get; set; } = new();
    /// <summary>
    /// Leads of the selected company, bound to the DxGrid; it is replaced rather than mutated, so
    /// each new list is a new Data parameter.
    /// </summary>
    private List<CustomerDto> customers = new();

    /// <summary>
    /// EditCompany assigns the very object held in companies, so the onchange binders write into
    /// that list entry and the left list shows edited names after the next render.
    /// </summary>
    private CompanyDto editCompany = new();

    /// <summary>
    /// Read only through Guid.TryParse; a missing or non-Guid value leaves the page with nothing
    /// selected.
    /// </summary>
    [Parameter] public string companyId { get; set; } = "";

    /// <summary>
    /// Holds " - " plus the company name and is appended to the page title.
    /// </summary>
    private string _companyName = "";
    /// <summary>
    /// Captured from the rendered DxGrid; GetCompanyLeads calls AutoFitColumnWidths on it after new
    /// leads arrive.
    /// </summary>
    private IGrid? Grid;

    /// <summary>
    /// The list filter text, written on every keystroke by oninput and again by the onchange
    /// binder.
    /// </summary>
    private string searchKey { get; set; } = string.Empty;
    private List<MarketAreaDto> marketArea = new();
    private List<UserDto> teamList = new();
    /// <summary>
    /// Users found by the last search who are not yet in the company; shown in the popover under
    /// the search box.
    /// </summary>
    private List<UserDto> newUserTeamList = new();

    /// <summary>
    /// Filled once on first render with a single "add" button; UserListActionClick recognises it by
    /// its ActionId "add".
    /// </summary>
    private List<UserListComponent.Button> actionButtons = new();
    private bool _showUserSearchResult;
    /// <summary>
    /// Null until a company is selected. It gates the add-user section, is passed to the comment
    /// and activity components, and is the guard that async loads compare against.
    /// </summary>
    private Guid? _selectedCompanyId;

    [Inject] private ICompanyService _companyService { get; set; }

    [Inject] private IMarketAreaService _marketAreaService { get; set; }

    [Inject] private IAnalyticService _analyticService { get; set; }

    [Inject] private IJSRuntime _js { get; set; }

    /// <summary>
    /// Raised with the current editCompany when the mapping component reports a successful mapping.
    /// </summary>
    [Parameter] public EventCallback<CompanyDto> OnCompanyProfileUpdated { get; set; }

    /// <summary>
    /// Lays out a row with a col-3 card holding the company list and a scrolling column holding
    /// details, leads and team, then activities below them. Each helper uses its own range of
    /// sequence numbers, such as 13–74 for the list and 83–145 for the detail, so numbers stay
    /// unique and fixed between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // For a company named Acme the title reads "ZallaTor  - Acme"; with no selection it is
        // just "ZallaTor ".
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "ZallaTor ");
            title.AddContent(3, _companyName);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "<h3>Manage company</h3>");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "row");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col-3");
        builder.OpenComponent<FluentCard>(10);
        builder.AddComponentParameter(11, "Class", "p-1");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)BuildCompanyList);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "col m-0");
        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "restHeight pe-2");
        builder.AddAttribute(80, "style", "overflow-y:scroll;");

        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "row m-0");
        // BuildCompanyDetail emits the col-5 detail block, and the sibling col div that follows
        // holds leads and team side by side with it.
        BuildCompanyDetail(builder);
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "col");
        BuildLeads(builder);
        BuildTeam(builder);
        builder.CloseElement();
        builder.CloseElement();

        // Activities sit below the detail row but inside the same scrolling container.
        BuildActivities(builder);

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildCompanyList(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "restHeight");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "d-flex flex-column h-100");

        builder.OpenElement(17, "div");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "d-sm-inline-block w-100");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "p-1");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "input-group input-group-navbar");
        builder.AddAttribute(24, "style", "border: 1px solid #ececec; border-bottom: 3px solid #bcbcbc");
        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "type", "text");
        // oninput updates searchKey on each keystroke so the list filters while typing; the
        // onchange binder with SetUpdatesAttributeName keeps the rendered value in step after the
        // field loses focus.
        builder.AddAttribute(27, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => SearchValueChanged(args)));
        builder.AddAttribute(28, "class", "form-control text-black");
        builder.AddAttribute(29, "placeholder", "");
        builder.AddAttribute(30, "aria-label", "Search");
        builder.AddAttribute(31, "value", BindConverter.FormatValue(searchKey));
        builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, value => searchKey = value, searchKey));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(34, "<button class=\"btn\" type=\"button\"><i class=\"align-middle fas fa-fw fa-search\"></i></button>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "flex-grow-1");
        builder.AddAttribute(38, "style", "overflow-y:auto");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "pt-0");
        builder.OpenElement(41, "table");
        builder.AddAttribute(42, "class", "table table-sm table-striped table-hover");
        builder.OpenElement(43, "tbody");
        // Case-insensitive substring match on lowered strings; for example "ac" matches "Acme"
        // because "acme" contains "ac". An empty searchKey matches every company, since
        // Contains("") is true.
        foreach (var company in companies.Where(x => x.Name.ToLower().Contains(searchKey.ToLower())))
        {
            builder.OpenElement(44, "tr");
            // Keying rows by Id lets the diff keep each row's identity when the filter adds or
            // removes rows above it.
            builder.SetKey(company.Id);
            builder.OpenElement(45, "td");
            builder.AddAttribute(46, "class", "ps-2");

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "d-flex align-items-center");
            // A ban icon marks companies with DisableTracking, and the "Unmapped" badge below
            // marks those without a TerritoryId.
            if (company.DisableTracking)
            {
                builder.AddMarkupContent(49, "<i class=\"fa fa-ban text-warning pe-1\"></i>");
            }
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, "class", "text-dark hljs-strong pb-1 flex-grow-1");
            builder.AddContent(52, company.Name);
            builder.CloseElement();
            builder.OpenElement(54, "div");
            if (!company.TerritoryId.HasValue)
            {
                builder.AddMarkupContent(55, "<span class=\"badge badge-subtle-danger me-2\">Unmapped</span>");
            }
            builder.CloseElement();
            builder.OpenElement(57, "span");
            builder.OpenElement(58, "a");
            // Relative link to the companyId route, so clicking selects this company through
            // OnParametersSet.
            builder.AddAttribute(59, "href", "launch/account/" + company.Id);
            builder.AddAttribute(60, "class", "btn btn-secondary btn-sm");
            builder.AddContent(61, "edit");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(63, "span");
            builder.AddContent(64, company.StateName);
            builder.AddContent(65, ", ");
            builder.AddContent(66, company.Country);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Covers the list with a progress ring while _loadingCompanyBusy is true; Dismissable is
        // false so a click cannot close it, and VisibleChanged writes any change back to the flag.
        builder.OpenComponent<FluentOverlay>(68);
        builder.AddComponentParameter(69, "Dismissable", false);
        builder.AddComponentParameter(70, "Opacity", 0.4);
        builder.AddComponentParameter(71, "Visible", _loadingCompanyBusy);
        builder.AddComponentParameter(72, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _loadingCompanyBusy = value; }));
        builder.AddAttribute(73, "ChildContent", (RenderFragment)(overlay =>
        {
            overlay.OpenComponent<FluentProgressRing>(74);
            overlay.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Each input is bound to a property of editCompany, so a change event writes straight into the
    /// selected company object.
    /// </summary>
    private void BuildCompanyDetail(RenderTreeBuilder builder)
    {
        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "col-5");
        builder.OpenElement(85, "fieldset");
        builder.AddAttribute(86, "class", "row p-0 m-0");

        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "col-12");
        builder.AddMarkupContent(89, "<span class=\"text-info\">Company Detail:</span>");
        builder.OpenElement(90, "input");
        builder.AddAttribute(91, "class", "form-control text-black hljs-strong bg-light");
        builder.AddAttribute(92, "type", "text");
        builder.AddAttribute(93, "value", BindConverter.FormatValue(editCompany.Name));
        builder.AddAttribute(94, "onchange", EventCallback.Factory.CreateBinder(this, value => editCompany.Name = value, editCompany.Name));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Each BuildDetailField call uses eight sequence numbers (base to base+7); the bases 96,
        // 105, 114 and 123 keep the ranges from overlapping.
        BuildDetailField(builder, 96, " col-12 pt-1", "Country:", editCompany.Country, value => editCompany.Country = value);
        BuildDetailField(builder, 105, " col-12 pt-1", "State:", editCompany.StateName, value => editCompany.StateName = value);
        BuildDetailField(builder, 114, "col-6 pt-1", "City:", editCompany.City, value => editCompany.City = value);
        BuildDetailField(builder, 123, "col-6 pt-1", "Postal Code:", editCompany.PostalCode, value => editCompany.PostalCode = value);

        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "pt-3");
        builder.AddMarkupContent(134, "<h6 class=\"p-0 m-0\">Mapping detail</h6>");
        // The reference capture replaces the placeholder _manageUnmappedCompany with the rendered
        // instance, and OnParametersSet and EditCompany then push the chosen company into it
        // through EditCompanyMapping.
        builder.OpenComponent<UnmappedCompanyComponent>(135);
        builder.AddComponentParameter(136, "SingleInstance", true);
        builder.AddComponentParameter(137, "MarketAreaData", marketArea);
        builder.AddComponentParameter(138, "OnSuccessfullMapped", EventCallback.Factory.Create(this, () => OnCompanyProfileUpdated.InvokeAsync(editCompany)));
        builder.AddComponentReferenceCapture(139, component => _manageUnmappedCompany = (UnmappedCompanyComponent)component);
        builder.CloseComponent();
        builder.CloseElement();

        // This CommentComponent sits in a d-none container and is hidden; the visible one is
        // rendered by BuildActivities.
        builder.OpenElement(141, "div");
        builder.AddAttribute(142, "class", "pt-1 d-none");
        builder.OpenComponent<CommentComponent>(143);
        builder.AddComponentParameter(144, "CompanyId", _selectedCompanyId);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a labelled text input with two-way binding through setValue; the caller passes the
    /// base sequence and must keep the next seven numbers free.
    /// </summary>
    private void BuildDetailField(RenderTreeBuilder builder, int sequence, string columnClass, string label, string? value, Action<string?> setValue)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", columnClass);
        builder.AddContent(sequence + 2, label);
        builder.OpenElement(sequence + 3, "input");
        builder.AddAttribute(sequence + 4, "class", "form-control bg-light");
        builder.AddAttribute(sequence + 5, "type", "text");
        builder.AddAttribute(sequence + 6, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(sequence + 7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the selected company's leads ten per page, with rows selectable by click and a busy
    /// overlay driven by _loadingLeadsBusy.
    /// </summary>
    private void BuildLeads(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(148, "<span class=\"text-info\">Company leads</span>");
        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "pb-2");
        builder.AddAttribute(151, "style", "position:relative; min-height:00px");

        builder.OpenComponent<DxGrid>(152);
        builder.AddComponentParameter(153, "Data", customers);
        builder.AddComponentParameter(154, "AutoExpandAllGroupRows", true);
        builder.AddComponentParameter(155, "AllowSelectRowByClick", true);
        builder.AddComponentParameter(156, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
        builder.AddComponentParameter(157, "PageSize", 10);
        builder.AddComponentParameter(158, "HighlightRowOnHover", true);
        builder.AddAttribute(159, "Columns", (RenderFragment)BuildLeadColumns);
        // Stores the grid so GetCompanyLeads can refit column widths once data arrives.
        builder.AddComponentReferenceCapture(189, grid => Grid = (DxGrid)grid);
        builder.CloseComponent();

        builder.OpenComponent<FluentOverlay>(191);
        builder.AddComponentParameter(192, "Dismissable", false);
        builder.AddComponentParameter(193, "Opacity", 0.4);
        builder.AddComponentParameter(194, "Visible", _loadingLeadsBusy);
        builder.AddComponentParameter(195, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { _loadingLeadsBusy = value; }));
        builder.AddAttribute(196, "ChildContent", (RenderFragment)(overlay =>
        {
            overlay.OpenComponent<FluentProgressRing>(197);
            overlay.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildLeadColumns(RenderTreeBuilder columns)
    {
        columns.OpenComponent<DxGridDataColumn>(160);
        columns.AddComponentParameter(161, "FieldName", "FirstName");
        columns.AddComponentParameter(162, "Caption", "Firstname");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(164);
        columns.AddComponentParameter(165, "FieldName", "LastName");
        columns.AddComponentParameter(166, "Caption", "Lastname");
        columns.AddComponentParameter(167, "Width", "120px");
        columns.AddComponentParameter(168, "MinWidth", 120);
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(170);
        columns.AddComponentParameter(171, "FieldName", "Email");
        columns.AddComponentParameter(172, "Caption", "Email");
        columns.CloseComponent();

        columns.OpenComponent<DxGridDataColumn>(174);
        columns.AddComponentParameter(175, "Caption", "Phone");
        columns.AddComponentParameter(176, "Width", "200px");
        columns.CloseComponent();

        // The last column's cell template turns the CustomerId value into an "edit" link to
        // launch/account/lead/{id}; its caption is a single space so the header stays blank.
        columns.OpenComponent<DxGridDataColumn>(178);
        columns.AddComponentParameter(179, "FieldName", "CustomerId");
        columns.AddComponentParameter(180, "Caption", " ");
        columns.AddComponentParameter(181, "Width", "60px");
        columns.AddComponentParameter(182, "MinWidth", 60);
        columns.AddComponentParameter(183, "TextAlignment", GridTextAlignment.Center);
        columns.AddAttribute(184, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)(context => cell =>
        {
            cell.OpenElement(185, "a");
            cell.AddAttribute(186, "href", "launch/account/lead/" + context.Value);
            cell.AddAttribute(187, "class", "btn btn-link grid-btn-link btn sm p-0 m-0");
            cell.AddContent(188, "edit");
            cell.CloseElement();
        }));
        columns.CloseComponent();
    }

    /// <summary>
    /// Lists current team members with phone and region; the add-user block renders only once a
    /// company is selected, because adding needs editCompany.Id.
    /// </summary>
    private void BuildTeam(RenderTreeBuilder builder)
    {
        builder.OpenElement(199, "div");
        builder.AddMarkupContent(200, "<span class=\"text-info\">Teams member</span>");
        builder.OpenComponent<UserListComponent>(201);
        builder.AddComponentParameter(202, "Users", teamList);
        builder.AddComponentParameter(203, "ShowPhone", true);
        builder.AddComponentParameter(204, "ShowRegion", true);
        builder.CloseComponent();

        builder.OpenElement(206, "div");
        builder.AddAttribute(207, "class", "ps-0");
        if (_selectedCompanyId.HasValue)
        {
            builder.OpenElement(208, "div");
            builder.AddAttribute(209, "class", "border-bottom");
            builder.AddAttribute(210, "style", "padding:8px; background-color: #efefef; border-radius:5px");
            builder.AddMarkupContent(211, "<div class=\"text-start text-sm\">Add user to team</div>");
            builder.OpenElement(212, "div");

            // The Id "userSearchTextBox" must match the popover's AnchorId below, or the results
            // popover loses its anchor.
            builder.OpenComponent<RebounceTextBox>(213);
            builder.AddComponentParameter(214, "Label", "Search for user");
            builder.AddComponentParameter(215, "Id", "userSearchTextBox");
            // Search text from the textbox goes to TextSearchForUserChanged, which fills
            // newUserTeamList and opens the popover.
            builder.AddComponentParameter(216, "OnSearch", EventCallback.Factory.Create<string>(this, TextSearchForUserChanged));
            builder.AddComponentReferenceCapture(217, component => _addUserRebounce = (RebounceTextBox)component);
            builder.CloseComponent();

            builder.OpenComponent<FluentPopover>(219);
            builder.AddComponentParameter(220, "Style", "width: 550px;");
            builder.AddComponentParameter(221, "HorizontalPosition", Microsoft.FluentUI.AspNetCore.Components.HorizontalPosition.Center);
            builder.AddComponentParameter(222, "AnchorId", "userSearchTextBox");
            builder.AddComponentParameter(223, "Open", _showUserSearchResult);
            builder.AddComponentParameter(224, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => { _showUserSearchResult = value; }));
            builder.AddAttribute(225, "Body", (RenderFragment)(body =>
            {
                body.OpenComponent<UserListComponent>(226);
                body.AddComponentParameter(227, "Users", newUserTeamList);
                body.AddComponentParameter(228, "ShowAction", true);
                body.AddComponentParameter(229, "ActionButton", actionButtons);
                // The handler receives a tuple of the clicked button and its user and unpacks it
                // for UserListActionClick.
                body.AddComponentParameter(230, "OnActionClick", EventCallback.Factory.Create<(UserListComponent.Button, UserDto)>(this, args => UserListActionClick(args.Item1, args.Item2)));
                body.CloseComponent();
                body.OpenElement(232, "span");
                body.AddAttribute(233, "class", "text-danger");
                // Shows "No record found" whenever the result list is empty, including after a
                // search that failed.
                body.AddContent(234, newUserTeamList.Count == 0 ? "No record found" : "");
                body.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the activity log with lead names and the visible comment panel, both scoped by
    /// _selectedCompanyId and given null when nothing is selected.
    /// </summary>
    private void BuildActivities(RenderTreeBuilder builder)
    {
        builder.OpenElement(236, "div");
        builder.AddAttribute(237, "class", " p-2 mt-4 p-0");
        builder.OpenElement(238, "div");
        builder.AddAttribute(239, "class", "row");

        builder.OpenElement(240, "div");
        builder.AddAttribute(241, "class", "col");
        builder.AddMarkupContent(242, "<span class=\"text-info\">Company leads activities</span>");
        builder.OpenElement(243, "div");
        builder.OpenComponent<ActivityLogComponent>(244);
        builder.AddComponentParameter(245, "ShowLeadNameColumn", true);
        builder.AddComponentParameter(246, "CompanyId", _selectedCompanyId);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(248, "div");
        builder.AddAttribute(249, "class", "col-3");
        builder.OpenComponent<CommentComponent>(250);
        builder.AddComponentParameter(251, "CompanyId", _selectedCompanyId);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs on every parameter change, including each move between /launch/account/{id} routes, and
    /// is also called directly after the first load. It resets all selection state first, so a Guid
    /// that is missing from companies leaves an empty detail area.
    /// </summary>
    protected override void OnParametersSet()
    {
        _selectedCompanyId = null;
        customers = new List<CustomerDto>();
        teamList = new List<UserDto>();
        editCompany = new CompanyDto();
        // Sends a fresh empty company to the mapping component so it stops showing the previous
        // company's mapping.
        _manageUnmappedCompany.EditCompanyMapping(editCompany);
        if (Guid.TryParse(companyId, out var id))
        {
            var company = companies.Where(x => x.Id == id).FirstOrDefault();
            if (company is null) return;
            EditCompany(company);
        }
    }

    /// <summary>
    /// A null event value becomes an empty string, which the list filter treats as matching every
    /// company.
    /// </summary>
    private void SearchValueChanged(ChangeEventArgs value)
    {
        searchKey = value.Value?.ToString() ?? string.Empty;
    }


    /// <summary>
    /// Starts as a placeholder instance so calls made before rendering have an object to call; the
    /// reference capture replaces it on render.
    /// </summary>
    private UnmappedCompanyComponent _manageUnmappedCompany = new();

    private RebounceTextBox _addUserRebounce = new();

    /// <summary>
    /// On first render the order matters: companies must be loaded before OnParametersSet runs, or
    /// the route's company cannot be found. The button is added only here, so it is registered
    /// once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadMarketArea();
            await LoadCompany();
            actionButtons.Add(new UserListComponent.Button("add", "add", "fas fa-user-plus"));
            // Re-runs the selection logic now that companies is filled; the re-render comes from
            // StateHasChanged inside the loads it starts.
            OnParametersSet();
        }
    }

    private async Task LoadMarketArea()
    {
        // A null reply becomes an empty list, so the mapping component always gets a non-null
        // list.
        marketArea = await _marketAreaService.GetMarketAreaAsync() ?? new List<MarketAreaDto>();
    }

    /// <summary>
    /// Sets the busy flag and renders before awaiting so the overlay shows during the call. On an
    /// exception the message goes to _js.ShowError and companies keeps its previous content;
    /// finally always clears the overlay.
    /// </summary>
    private async Task LoadCompany()
    {
        _loadingCompanyBusy = true;
        StateHasChanged();
        try
        {
            companies = (await _companyService.GetCompanys())?.OrderBy(x => x.Name).ToList() ?? new List<CompanyDto>();
        }
        catch (Exception e)
        {
            _js.ShowError(e.Message);
        }
        finally
        {
            _loadingCompanyBusy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Declared async void, so the caller does not wait. The selection fields are set before the
    /// first await, which means OnParametersSet returns with _selectedCompanyId already set. Leads
    /// load before users, and an exception in either skips the rest, clears the leads overlay and
    /// shows the error.
    /// </summary>
    private async void EditCompany(CompanyDto company)
    {
        editCompany = company;
        _manageUnmappedCompany.EditCompanyMapping(company);
        _selectedCompanyId = company.Id;
        _companyName = " - " + editCompany.Name;
        try
        {
            await GetCompanyLeads(editCompany.Id);
            await GetUsersByCompanyId(editCompany.Id);
        }
        catch (Exception e)
        {
            _loadingLeadsBusy = false;
            _js.ShowError(e.Message);
            StateHasChanged();
        }

    }
    private bool _loadingCompanyBusy;
    private bool _loadingLeadsBusy;
    /// <summary>
    /// Clears customers first so the grid stops showing the previous company's leads. The reply is
    /// kept only if companyId still equals _selectedCompanyId; for example, if A is requested and
    /// the user moves to B before A's reply, the guard fails and A's leads are dropped.
    /// </summary>
    private async Task GetCompanyLeads(Guid companyId)
    {
        customers = new List<CustomerDto>();

        _loadingLeadsBusy = true;
        var leads = await _companyService.GetLeadsByCompanyId(companyId) ?? new List<CustomerDto>();
        if (companyId == _selectedCompanyId) customers = leads;
        Grid.AutoFitColumnWidths();
        _loadingLeadsBusy = false;
        StateHasChanged();
    }

    /// <summary>
    /// Uses the same stale-reply guard as GetCompanyLeads; it does not clear teamList because
    /// OnParametersSet already did that before selecting.
    /// </summary>
    public async Task GetUsersByCompanyId(Guid companyId)
    {
        var team = await _companyService.GetUsersInCompanyById(companyId) ?? new List<UserDto>();
        if (companyId == _selectedCompanyId) teamList = team;
        StateHasChanged();
    }

    /// <summary>
    /// An empty search returns early and leaves the popover as it was. The open flag is set before
    /// the await, so the render after the callback can open the popover with the previous results;
    /// the final StateHasChanged shows the new ones, and on error the old list stays.
    /// </summary>
    public async void TextSearchForUserChanged(string search)
    {
        if (string.IsNullOrEmpty(search)) return;
        _showUserSearchResult = true;
        try
        {
            newUserTeamList = await _companyService.GetUsersNotInCompanyById(editCompany.Id, search) ?? new List<UserDto>();
        }
        catch (Exception e)
        {
            _js.ShowError(e.Message);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Only the "add" button is handled. It closes the popover and clears the search box before the
    /// request, then replaces teamList with the list the service returns; on an error the current
    /// team stays and the message is shown.
    /// </summary>
    private async void UserListActionClick(UserListComponent.Button button, UserDto user)
    {
        if (button.ActionId == "add")
        {
            _showUserSearchResult = false;
            _addUserRebounce.ClearText();
            try
            {
                teamList = await _companyService.AddSpecialAccount(new(editCompany.Id, user.Id)) ?? new List<UserDto>();
            }
            catch (Exception e)
            {
                _js.ShowError(e.Message);
            }
            StateHasChanged();
        }
    }
}
