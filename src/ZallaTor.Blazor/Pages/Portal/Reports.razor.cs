/*
 * Renders a report page where the user picks one week or one month, fetches the web activity
 * records for that date range from the analytic service, and shows them in a grid. The route value
 * decides the report type, and that type decides which calendar is drawn, which date range the
 * "Prepare" button builds, and the wording of the heading and the spreadsheet subject.
 * GetActivityReport turns the calendar selection into a start and end date. GetReportAsync loads
 * the rows and the heading and toggles the shared busy flag that drives the overlay, progress
 * ring, loading panel and button state. ExportReport writes the loaded rows to an Excel workbook
 * and sends it to the browser, so it only has data after a report has been prepared.
 */
using ClosedXML.Excel;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Layout;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Shared;
using ZallaTor.Shared.Dtos;
using System.Linq.Expressions;

namespace ZallaTor.Blazor.Pages.Portal;
[Layout(typeof(PortalLayout)), Route("/launch/report/{ReportType}")]
public class ReportPageComponent : ComponentBase
{
    /// <summary>
    /// The two report kinds. Every string that mentions the report type is chosen from this value.
    /// </summary>
    enum EnumReportType { Weekly, Monthly }
    [Inject] private IJSRuntime js { get; set; }
    [Inject] private IMarketAreaService _marketAreaService { get; set; }
    [Inject] private IAnalyticService _analyticService { get; set; }
    /// <summary>
    /// The report type comes from the route segment. OnParametersSet reduces it to enumReport, and
    /// it is also shown, sentence-cased, in the page heading.
    /// </summary>
    [SupplyParameterFromQuery, Parameter] public string ReportType { get; set; } = string.Empty;


    /// <summary>
    /// The month picked in the monthly calendar. It stays null until the user picks one, and
    /// GetActivityReport does nothing while it is null.
    /// </summary>
    private DateTime? SelectedMonth;
    /// <summary>
    /// Dates the weekly calendar reports as selected. SelectOneWeek makes each pick span a whole
    /// week.
    /// </summary>
    private IEnumerable<DateTime> WeeklySelectedDates = [];
    /// <summary>
    /// The month the calendar view is showing, kept in two-way sync through PickerMonthChanged. It
    /// starts at today.
    /// </summary>
    private DateTime PickerMonth = DateTime.Today;
    /// <summary>
    /// A single busy flag shared by the calendar overlay, the progress ring, the prepare button's
    /// Disabled state and the grid's loading panel, so all of them switch together.
    /// </summary>
    private bool _isbusy = false;
    /// <summary>
    /// Rows shown in the grid and written by ExportReport, newest first after GetReportAsync.
    /// </summary>
    List<CustomerWebActivityDto> report = [];
    /// <summary>
    /// An empty value means no report has loaded successfully, which keeps the download button
    /// disabled.
    /// </summary>
    private string reportHeading = string.Empty;
    private EnumReportType enumReport;

    /// <summary>
    /// Lays out a left column (a calendar card with a busy overlay, then the prepare button) and a
    /// right column (the scrolling data grid, then a dark footer with the report heading and the
    /// download button).
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "h3");
        __builder.AddContent(1, ZallaTor.Shared.Extensions.SentenceCase(ReportType));
        __builder.AddContent(2, " report");
        __builder.CloseElement();
        __builder.AddMarkupContent(3, "\r\n\r\n");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "d-flex gap-2");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "style", "position: relative;");
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class");
        __builder.AddAttribute(10, "style", "height:auto");
        __builder.OpenElement(11, "div");

        __builder.AddAttribute(12, "style", "width:250px");

        __builder.OpenComponent<FluentCard>(13);
        __builder.AddComponentParameter(14, "Class", "p-2 m-0");
        __builder.AddAttribute(15, "ChildContent", (RenderFragment)((__builder2) => {

            // The weekly type gets a range-select calendar. The monthly type gets a month-view
            // calendar bound to SelectedMonth.
            if (enumReport == EnumReportType.Weekly)
            {
                __builder2.OpenComponent<FluentCalendar>(16);
                // DisabledDay blocks future days, and SelectOneWeek widens a hovered or clicked
                // day into a full week range.
                __builder2.AddComponentParameter(17, "DisabledDateFunc", new Func<DateTime, bool>(DisabledDay));
                __builder2.AddComponentParameter(18, "SelectDatesHover", new Func<DateTime, IEnumerable<DateTime>>(SelectOneWeek));
                __builder2.AddComponentParameter(19, "SelectMode", CalendarSelectMode.Range);
                __builder2.AddComponentParameter(20, "SelectedDates", WeeklySelectedDates);
                // Writes the picked range back into WeeklySelectedDates so GetActivityReport can
                // read it.
                __builder2.AddComponentParameter(21, "SelectedDatesChanged", EventCallback.Factory.Create<IEnumerable<DateTime>>(this, value => WeeklySelectedDates = value));
                __builder2.CloseComponent();
            }
            else
            {
                __builder2.OpenComponent<FluentCalendar>(22);
                __builder2.AddComponentParameter(23, "View", CalendarViews.Months);
                __builder2.AddComponentParameter(24, "Style", "height: 230px;");
                __builder2.AddComponentParameter(25, "Value", SelectedMonth);
                __builder2.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => SelectedMonth = value));
                // ValueExpression tells the calendar which field its Value binding refers to,
                // completing the two-way binding with ValueChanged.
                __builder2.AddComponentParameter(27, "ValueExpression", (Expression<Func<DateTime?>>)(() => SelectedMonth));
                __builder2.AddComponentParameter(28, "PickerMonth", PickerMonth);
                __builder2.AddComponentParameter(29, "PickerMonthChanged", EventCallback.Factory.Create<DateTime>(this, value => PickerMonth = value));
                __builder2.CloseComponent();
            }

            __builder2.OpenComponent<FluentOverlay>(30);
            __builder2.AddComponentParameter(31, "Dismissable", false);
            __builder2.AddComponentParameter(32, "Opacity", 0.4);
            __builder2.AddComponentParameter(33, "Visible", _isbusy);
            __builder2.AddComponentParameter(34, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isbusy = value));
            __builder2.CloseComponent();

        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(35, "\r\n\r\n            ");
        __builder.OpenElement(36, "div");
        __builder.AddAttribute(37, "class", "d-flex justify-content-end pt-4");
        __builder.OpenComponent<FluentProgressRing>(38);
        __builder.AddComponentParameter(39, "Visible", _isbusy);
        __builder.CloseComponent();
        __builder.AddMarkupContent(40, "\r\n                ");
        __builder.OpenComponent<FluentButton>(41);
        __builder.AddComponentParameter(42, "Disabled", _isbusy);
        __builder.AddComponentParameter(43, "Class", "ps-3");
        __builder.AddComponentParameter(44, "Appearance", Appearance.Accent);
        // Clicking the button prepares the report for the current selection. While _isbusy is true
        // the button is disabled, so a second request cannot start mid-fetch.
        __builder.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, GetActivityReport));
        __builder.AddAttribute(46, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.AddContent(47, "Prepare ");
            // The button label shows the enum name, for example "Prepare Weekly Report".
            __builder2.AddContent(48, enumReport);
            __builder2.AddContent(49, " Report");
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(50, "\r\n    ");
        __builder.OpenElement(51, "div");
        __builder.AddAttribute(52, "class", "flex-grow-1");
        __builder.OpenElement(53, "div");
        __builder.AddAttribute(54, "class", "restHeight restHeight");
        __builder.AddAttribute(55, "minus", "45");
        __builder.AddAttribute(56, "style", "overflow-y:scroll");

        __builder.OpenComponent<DxLoadingPanel>(57);
        __builder.AddComponentParameter(58, "IsContentBlocked", true);
        __builder.AddComponentParameter(59, "ApplyBackgroundShading", true);
        __builder.AddComponentParameter(60, "IndicatorAreaVisible", false);
        __builder.AddComponentParameter(61, "Text", "Fetching Data...");
        __builder.AddComponentParameter(62, "Visible", _isbusy);
        __builder.AddComponentParameter(63, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isbusy = value));
        __builder.AddAttribute(64, "ChildContent", (RenderFragment)((__builder2) => {

            // The grid binds to report. GetReportAsync replaces the list instead of changing it in
            // place, and then calls StateHasChanged so the grid picks up the new list.
            __builder2.OpenComponent<DxGrid>(65);
            __builder2.AddComponentParameter(66, "Data", report);
            __builder2.AddComponentParameter(67, "ShowSearchBox", true);
            __builder2.AddComponentParameter(68, "ShowGroupPanel", true);
            __builder2.AddComponentParameter(69, "AutoExpandAllGroupRows", true);
            __builder2.AddComponentParameter(70, "AllowSelectRowByClick", true);
            __builder2.AddComponentParameter(71, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
            __builder2.AddComponentParameter(72, "ColumnResizeMode", GridColumnResizeMode.NextColumn);
            __builder2.AddComponentParameter(73, "PageSize", 10);
            __builder2.AddComponentParameter(74, "HighlightRowOnHover", true);
            // The grid shows only part of each record. ExportReport writes a wider set of fields,
            // such as product description and location.
            __builder2.AddAttribute(75, "Columns", (RenderFragment)((__builder3) => {
                __builder3.OpenComponent<DxGridDataColumn>(76);
                __builder3.AddComponentParameter(77, "FieldName", "CreatedOnUtc");
                __builder3.AddComponentParameter(78, "Caption", "Event Date");
                __builder3.AddComponentParameter(79, "Width", "120px");
                __builder3.AddComponentParameter(80, "MinWidth", 120);
                   __builder3.CloseComponent();
                   __builder3.AddMarkupContent(81, "\r\n                        ");
                   __builder3.OpenComponent<DxGridDataColumn>(82);
                   __builder3.AddComponentParameter(83, "FieldName", "FullName");
                   __builder3.AddComponentParameter(84, "Caption", "Lead");
                   __builder3.CloseComponent();
                   __builder3.AddMarkupContent(85, "\r\n                        ");
                   __builder3.OpenComponent<DxGridDataColumn>(86);
                   __builder3.AddComponentParameter(87, "FieldName", "Company");
                   __builder3.AddComponentParameter(88, "Caption", "Company");
                   __builder3.CloseComponent();
                   __builder3.AddMarkupContent(89, "\r\n                        ");
                   __builder3.OpenComponent<DxGridDataColumn>(90);
                   __builder3.AddComponentParameter(91, "FieldName", "Email");
                   __builder3.AddComponentParameter(92, "Caption", "Email");
                   __builder3.CloseComponent();
                   __builder3.AddMarkupContent(93, "\r\n                        ");
                   __builder3.OpenComponent<DxGridDataColumn>(94);
                   __builder3.AddComponentParameter(95, "FieldName", "ActionType");
                   __builder3.AddComponentParameter(96, "Caption", "Action");
                   __builder3.AddComponentParameter(97, "Width", "140px");
                   __builder3.AddComponentParameter(98, "MinWidth", 120);
                   __builder3.CloseComponent();
                   __builder3.AddMarkupContent(99, "\r\n                        ");
                   __builder3.OpenComponent<DxGridDataColumn>(100);
                   __builder3.AddComponentParameter(101, "FieldName", "FileName");
                   __builder3.AddComponentParameter(102, "Caption", "File name");
                   __builder3.AddComponentParameter(103, "Width", "200px");
                   __builder3.CloseComponent();
                          __builder3.AddMarkupContent(104, "\r\n                        ");
                          __builder3.OpenComponent<DxGridDataColumn>(105);
                          __builder3.AddComponentParameter(106, "FieldName", "ProductName");
                          __builder3.AddComponentParameter(107, "Caption", "Product Name");
                          __builder3.CloseComponent();
                          __builder3.AddMarkupContent(108, "\r\n                        ");
                          __builder3.OpenComponent<DxGridDataColumn>(109);
                   __builder3.AddComponentParameter(110, "FieldName", "ProductManufacturerName");
                   __builder3.AddComponentParameter(111, "Caption", "Manufacturer");
                   __builder3.AddComponentParameter(112, "Width", "180px");
                   __builder3.AddComponentParameter(113, "MinWidth", 180);
                   __builder3.CloseComponent();
               }));
            // Captures the grid instance into Grid so GetActivityReport can call
            // AutoFitColumnWidths after a monthly load.
            __builder2.AddComponentReferenceCapture(114, (__value) => Grid = (DxGrid)__value);
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(115, "\r\n        ");
        __builder.OpenElement(116, "div");
        __builder.AddAttribute(117, "class", "mt-2");
        __builder.OpenComponent<FluentCard>(118);
        __builder.AddComponentParameter(119, "Class", "p-2 bg-dark");
        __builder.AddAttribute(120, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenElement(121, "div");
            __builder2.AddAttribute(122, "class", "d-flex justify-content-end align-items-center gap-3");
            __builder2.AddAttribute(123, "style", "text-align:right");
            __builder2.OpenElement(124, "h5");
            __builder2.AddAttribute(125, "class", "p-0 m-0 text-white");
            __builder2.AddContent(126, reportHeading);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(127, "\r\n                    ");
            __builder2.OpenComponent<FluentButton>(128);
            // Download is enabled only once a heading exists, which GetReportAsync sets only after
            // a successful fetch.
            __builder2.AddComponentParameter(129, "Disabled", string.IsNullOrEmpty(reportHeading));
            __builder2.AddComponentParameter(130, "Appearance", Appearance.Accent);
            __builder2.AddComponentParameter(131, "OnClick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ExportReport));
            __builder2.AddAttribute(132, "ChildContent", (RenderFragment)((__builder3) => {
                __builder3.AddContent(133, "Download Report");
            }));
            __builder2.CloseComponent();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Prevent selecting a future day
    /// </summary>
    private bool DisabledDay(DateTime date) => date.Date > DateTime.Now.Date;

    /// <summary>
    /// Select one week in the calendar at a time
    /// </summary>
    IEnumerable<DateTime> SelectOneWeek(DateTime date) => [date.StartOfWeek(DayOfWeek.Sunday), date.StartOfWeek(DayOfWeek.Sunday).AddDays(6)];

    /// <summary>
    /// Runs every time the route parameter changes. A type such as "weekly" or "Week-Report"
    /// contains "week" after lowercasing and gives Weekly. Anything else, including "monthly",
    /// falls back to Monthly.
    /// </summary>
    protected override void OnParametersSet()
    {
        enumReport = ReportType.ToLower().Contains("week") ? EnumReportType.Weekly : EnumReportType.Monthly;
    }

    /// <summary>
    /// Turns the current calendar selection into an inclusive start and end date and delegates the
    /// fetch to GetReportAsync.
    /// </summary>
    private async Task GetActivityReport()
    {
        if (enumReport == EnumReportType.Weekly)
        {
            // Treats a null or empty selection as nothing to do, so Min and Max below never run on
            // an empty sequence.
            if ((WeeklySelectedDates ?? Array.Empty<DateTime>()).Count() == 0) return;
            // Takes the earliest and latest selected dates, so the range covers the whole week
            // whatever order the calendar returns the dates in.
            var startDate = WeeklySelectedDates.Min(x => x);
            var endDate = WeeklySelectedDates.Max(x => x);
            await GetReportAsync(startDate, endDate);
        }
        else
        {
            //for month
            if (SelectedMonth == null) return;
            var startDate = SelectedMonth.Value;
            // The end date is the last day of the month: for a selected value of 1 March,
            // AddMonths(1) gives 1 April and AddDays(-1) gives 31 March.
            var endDate = SelectedMonth.Value.AddMonths(1).AddDays(-1);
            await GetReportAsync(startDate, endDate);
            // Resizes the grid columns to fit the freshly loaded monthly rows. This runs after the
            // await, so the new data is already in report.
            Grid.AutoFitColumnWidths();
        }
    }


    /// <summary>
    /// Loads rows for the given range and builds the heading. The service call is wrapped so a
    /// failure shows an error message instead of escaping the click handler.
    /// </summary>
    private async Task GetReportAsync(DateTime startDate, DateTime endDate)
    {
        try
        {
            // Clearing the rows and heading first means that if the fetch fails, the grid is empty
            // and the download button stays disabled instead of offering stale data.
            report = [];
            reportHeading = string.Empty;
            // Blazor re-renders when an event handler first yields at an await, so this busy state
            // is visible while the service call runs.
            _isbusy = true;
            var data = await _analyticService.Report(new ReportRequestDto { StartDate = startDate, EndDate = endDate });
            // The heading is set only after the call returns, for example "Monthly activity report
            // between" the short-date forms of the start and end dates.
            reportHeading = $"{(enumReport == EnumReportType.Weekly ? "Weekly" : "Monthly")} activity report between {startDate.ToShortDateString()} and {endDate.ToShortDateString()}";
            // A null result becomes an empty list. Otherwise the rows are sorted newest first by
            // CreatedOnUtc.
            report = data?.OrderByDescending(x => x.CreatedOnUtc).ToList() ?? [];
        }
        catch (Exception e)
        {
            // Shows the exception message through the JS runtime extension. report and
            // reportHeading keep the empty values set at the start.
            js.ShowError(e.Message);
        }
        finally
        {
            // Clears the busy state and forces a render on both success and failure, so the
            // overlay and loading panel never stay stuck on.
            _isbusy = false;
            StateHasChanged();
        }
    }

    
    /// <summary>
    /// Set by the grid's reference capture during rendering, so it is null until the page has
    /// rendered once.
    /// </summary>
    private IGrid Grid;

    /// <summary>
    /// Builds an Excel workbook from report in memory and hands it to the browser as a file
    /// download. It exports the full loaded list in its sorted order, not the grid's current
    /// search, filter or grouping.
    /// </summary>
    private async Task ExportReport()
    {
        using XLWorkbook workbook = new XLWorkbook();
        // These values are stored as workbook document properties, and the subject follows the
        // current report type.
        workbook.Properties.Author = "Fabrikam";
        workbook.Properties.Title = "Lead Activity Report";
        workbook.Properties.Subject = $"{(enumReport == EnumReportType.Weekly ? "Weekly" : "Monthly")} activity report";
        // Row 1 holds the report heading, row 2 the twelve column titles, and data starts at row
        // 3.
        var sheet = workbook.Worksheets.Add("Report");
        sheet.Cell(1, 1).Value = reportHeading;
        sheet.Cell(2, 1).Value = "Date";
        sheet.Cell(2, 2).Value = "Type";

        sheet.Cell(2, 3).Value = "Product Name";
        sheet.Cell(2, 4).Value = "Product Description";

        sheet.Cell(2, 5).Value = "Company";
        sheet.Cell(2, 6).Value = "First Name";
        sheet.Cell(2, 7).Value = "Last Name";
        sheet.Cell(2, 8).Value = "Email";
        sheet.Cell(2, 9).Value = "Country";
        sheet.Cell(2, 10).Value = "State";
        sheet.Cell(2, 11).Value = "City";
        sheet.Cell(2, 12).Value = "Zipcode";

        // Bolds the heading row and the column-title row only.
        sheet.Row(1).Style.Font.SetBold();
        sheet.Row(2).Style.Font.SetBold();

        // Each record takes the next row: with five records, the data fills rows 3 through 7.
        int i = 3;
        foreach (var item in report)
        {
            sheet.Cell(i, 1).Value = item.CreatedOnUtc;
            sheet.Cell(i, 2).Value = item.ActionType;
            sheet.Cell(i, 3).Value = item.ProductName;
            sheet.Cell(i, 4).Value = item.ProductDescription;
            sheet.Cell(i, 5).Value = item.Company;
            sheet.Cell(i, 6).Value = item.FirstName;
            sheet.Cell(i, 7).Value = item.LastName;
            sheet.Cell(i, 8).Value = item.Email;
            sheet.Cell(i, 9).Value = item.CountryName;
            sheet.Cell(i, 10).Value = item.StateName;
            sheet.Cell(i, 11).Value = item.City;
            sheet.Cell(i, 12).Value = item.ZipPostalCode;
            i++;
        }

        using MemoryStream excelExportStream = new();
        // Serializes the workbook into the memory stream as an .xlsx file.
        workbook.SaveAs(excelExportStream);

        // Sends the stream to the browser under a fixed file name. The using declarations dispose
        // the stream and workbook at the end of the method, after this await has finished.
        await js.DownloadFile("Fabrikam Report.xlsx", excelExportStream);
    }
}
