using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using ZallaTor.Shared.Dtos;
using ZallaTor.Blazor.Services.Interface;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;

namespace ZallaTor.Blazor.Layout
{
    public partial class MainLayout
    {
    }
}
