// Stand-in for DevExpress.Blazor: the grid interface, the template context and the enums the client uses.
namespace DevExpress.Blazor;

public interface IGrid
{
    void Reload();
    void AutoFitColumnWidths();
}

public class GridDataColumnCellDisplayTemplateContext
{
    public object? Value { get; init; }
}

/// <summary>
/// DevExpress defines more members for these enums.
/// </summary>
public enum GridFilterMenuButtonDisplayMode { Always, Never }
public enum GridColumnResizeMode { NextColumn }
public enum GridTextAlignment { Center }
public enum SizeMode { Small }
public enum CheckBoxContentAlignment { Center }
public enum RadioGroupLayout { Horizontal }
