// Stand-in for DevExpress.Blazor: the grid columns. They render nothing themselves; the DxGrid they sit in draws them.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor;

public abstract class DxGridColumn : ComponentBase
{
    [CascadingParameter] internal DxGrid Grid { get; set; } = default!;
    [Parameter] public string? Caption { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public int MinWidth { get; set; }
    [Parameter] public bool Visible { get; set; } = true;

    internal virtual string Style => (Width is null ? "" : $"width:{Width};") + (MinWidth > 0 ? $"min-width:{MinWidth}px;" : "");

    internal abstract RenderFragment RenderCell(object item);

    internal virtual string? TextOf(object item) => null;

    protected override void OnInitialized() => Grid.AddColumn(this);
}

public class DxGridDataColumn : DxGridColumn
{
    [Parameter] public string? FieldName { get; set; }
    /// <summary>
    /// In this stub FilterMenuButtonDisplayMode is accepted but ignored, whereas DevExpress uses it
    /// to show or hide the column's filter menu button.
    /// </summary>
    [Parameter] public GridFilterMenuButtonDisplayMode FilterMenuButtonDisplayMode { get; set; }
    [Parameter] public GridTextAlignment? TextAlignment { get; set; }
    [Parameter] public RenderFragment<GridDataColumnCellDisplayTemplateContext>? CellDisplayTemplate { get; set; }

    internal override string Style => base.Style + (TextAlignment == GridTextAlignment.Center ? "text-align:center;" : "");

    private object? ValueOf(object item) => FieldName is null ? null : item.GetType().GetProperty(FieldName)?.GetValue(item);

    internal override string? TextOf(object item) => ValueOf(item)?.ToString();

    internal override RenderFragment RenderCell(object item) => CellDisplayTemplate is null
        ? builder => builder.AddContent(0, TextOf(item))
        : CellDisplayTemplate(new GridDataColumnCellDisplayTemplateContext { Value = ValueOf(item) });
}

public class DxGridSelectionColumn : DxGridColumn
{
    internal override RenderFragment RenderCell(object item) => builder =>
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "checkbox");
        builder.AddAttribute(2, "checked", Grid.IsSelected(item));
        builder.AddAttribute(3, "onchange", EventCallback.Factory.Create(this, () => Grid.ToggleSelection(item)));
        builder.AddEventStopPropagationAttribute(4, "onclick", true);
        builder.CloseElement();
    };
}
