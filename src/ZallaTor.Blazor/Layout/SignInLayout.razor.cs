using ZallaTor.Services.Interface;

namespace ZallaTor.Blazor.Layout
{
    public partial class SignInLayout
    {

    }
}
