/*
 * Renders the company mapping card: a red badge with the count of unmapped companies, then a
 * loading panel wrapping a grid of those companies. Every value shown comes from fields set in the
 * other half of the partial class. unmappedCompanies feeds both the badge and the grid,
 * marketAreas is handed to each row, and _isBusy controls the panel. Each grid row embeds an
 * UnmappedCompanyComponent whose success callback re-runs GetUnmappedCompanies, so the list and
 * the badge are fetched again. The rendered grid is captured into Grid so the loading code can
 * reload it and autofit its columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Pages.Portal.Components
{
    public partial class DashboardCompanyMappingComponent : ComponentBase
    {
        /// <summary>
        /// Reads the fields at each render, so the badge count, grid data and panel visibility
        /// match their values at that moment; nothing here fetches data.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The outer FluentCard has no padding (p-0); the badge row adds its own p-2 ps-3
            // padding instead.
            __builder.OpenComponent(0, typeof(Microsoft.FluentUI.AspNetCore.Components.FluentCard));
            __builder.AddAttribute(1, "Class", "p-0");
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(3, "div");
                __builder2.AddAttribute(4, "class", "card-body");
                __builder2.OpenElement(5, "div");
                __builder2.OpenElement(6, "div");
                __builder2.AddAttribute(7, "class", "p-2 ps-3");
                __builder2.OpenComponent(8, typeof(Microsoft.FluentUI.AspNetCore.Components.FluentBadge));
                __builder2.AddAttribute(9, "Fill", "somevalue");
                __builder2.AddAttribute(10, "BackgroundColor", "red");
                __builder2.AddAttribute(11, "Color", "white");
                __builder2.AddAttribute(12, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    // The count is read at render time, so with 3 companies loaded the badge reads
                    // "Unmapped Companies: 3 records ". It shows 0 while the list is cleared just
                    // before a fetch.
                    __builder3.AddContent(13, "Unmapped Companies: ");
                    __builder3.AddContent(14, unmappedCompanies.Count);
                    __builder3.AddContent(15, " records ");
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(16, "\r\n        ");
                // The panel blocks and shades the grid while _isBusy is true. VisibleChanged
                // writes any change the panel makes back into _isBusy, keeping the two in step.
                __builder2.OpenComponent(17, typeof(DevExpress.Blazor.DxLoadingPanel));
                __builder2.AddAttribute(18, "IsContentBlocked", true);
                __builder2.AddAttribute(19, "ApplyBackgroundShading", true);
                __builder2.AddAttribute(20, "IndicatorAreaVisible", false);
                __builder2.AddAttribute(21, "Text", "Fetching Data...");
                __builder2.AddAttribute(22, "Visible", _isBusy);
                __builder2.AddAttribute(23, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => _isBusy = value));
                __builder2.AddAttribute(24, "ChildContent", (RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent(25, typeof(DevExpress.Blazor.DxGrid));
                    // The grid gets the list instance held at render time. GetUnmappedCompanies
                    // replaces the list rather than editing it, then calls StateHasChanged and
                    // Reload so the grid picks up the new instance.
                    __builder3.AddAttribute(26, "Data", unmappedCompanies);
                    __builder3.AddAttribute(27, "AllowSelectRowByClick", true);
                    __builder3.AddAttribute(28, "FilterMenuButtonDisplayMode", GridFilterMenuButtonDisplayMode.Always);
                    __builder3.AddAttribute(29, "ColumnResizeMode", DevExpress.Blazor.GridColumnResizeMode.NextColumn);
                    __builder3.AddAttribute(30, "PageSize", 80);
                    __builder3.AddAttribute(31, "TextWrapEnabled", false);
                    __builder3.AddAttribute(32, "HighlightRowOnHover", true);
                    __builder3.AddAttribute(33, "Columns", (RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent(34, typeof(DevExpress.Blazor.DxGridSelectionColumn));
                        __builder4.AddAttribute(35, "Width", "50px");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(36, "\r\n                    ");
                        __builder4.OpenComponent(37, typeof(DevExpress.Blazor.DxGridDataColumn));
                        __builder4.AddAttribute(38, "FieldName", "Name");
                        __builder4.AddAttribute(39, "Caption", "Company");
                        __builder4.AddAttribute(40, "MinWidth", 120);
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(41, "\r\n                    ");
                        __builder4.OpenComponent(42, typeof(DevExpress.Blazor.DxGridDataColumn));
                        __builder4.AddAttribute(43, "FieldName", "Country");
                        __builder4.AddAttribute(44, "Caption", "Country");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(45, "\r\n                    ");
                        __builder4.OpenComponent(46, typeof(DevExpress.Blazor.DxGridDataColumn));
                        __builder4.AddAttribute(47, "FieldName", "StateName");
                        __builder4.AddAttribute(48, "Caption", "State");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(49, "\r\n                    ");
                        __builder4.OpenComponent(50, typeof(DevExpress.Blazor.DxGridDataColumn));
                        __builder4.AddAttribute(51, "FieldName", "City");
                        __builder4.AddAttribute(52, "Caption", "City");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(53, "\r\n                    ");
                        __builder4.OpenComponent(54, typeof(DevExpress.Blazor.DxGridDataColumn));
                        __builder4.AddAttribute(55, "FieldName", "PostalCode");
                        __builder4.AddAttribute(56, "Caption", "PostalCode");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(57, "\r\n                    ");
                        // The Id column has a blank caption and does not show the Guid; it serves
                        // as the 550px host for the per-row mapping control.
                        __builder4.OpenComponent(58, typeof(DevExpress.Blazor.DxGridDataColumn));
                        __builder4.AddAttribute(59, "FieldName", "Id");
                        __builder4.AddAttribute(60, "Caption", " ");
                        __builder4.AddAttribute(61, "MinWidth", 550);
                        __builder4.AddAttribute(62, "Width", "550");
                        __builder4.AddAttribute(63, "CellDisplayTemplate", (RenderFragment<GridDataColumnCellDisplayTemplateContext>)((GridDataColumnCellDisplayTemplateContext context) => (__builder5) =>
                        {
                            __builder5.OpenElement(64, "div");
                            // Finds the row's company by comparing each Id with the cell value
                            // unboxed as Guid; First throws InvalidOperationException if no entry
                            // in the current list matches.
                            CompanyDto company = unmappedCompanies.Where(x => x.Id == (Guid)context.Value).First();
                            __builder5.OpenComponent(65, typeof(ZallaTor.Blazor.Pages.Portal.Components.UnmappedCompanyComponent));
                            // Each row's control receives the shared market area list. Through
                            // OnSuccessfullMapped it also gets a callback to GetUnmappedCompanies,
                            // so one successful mapping refetches and re-sorts the whole list
                            // rather than removing just that row.
                            __builder5.AddAttribute(66, "MarketAreaData", marketAreas);
                            __builder5.AddAttribute(67, "OnSuccessfullMapped", EventCallback.Factory.Create(this, GetUnmappedCompanies));
                            __builder5.AddAttribute(68, "Company", company);
                            __builder5.CloseComponent();
                            __builder5.CloseElement();
                        }));
                        __builder4.CloseComponent();
                    }));
                    // Stores the rendered grid in Grid once rendering has run. The loading code
                    // calls Reload and AutoFitColumnWidths on it, so loading has to start after
                    // the first render has assigned it.
                    __builder3.AddComponentReferenceCapture(69, __value => Grid = (DevExpress.Blazor.DxGrid)__value);
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
        }
    }
}
