using Microsoft.AspNetCore.Components;


namespace ZallaTor.Blazor.Layout;
public partial class NotFound : ComponentBase
{

}
