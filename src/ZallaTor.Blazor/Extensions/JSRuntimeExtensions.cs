/*
 * Extension methods on IJSRuntime that pass UI actions to JavaScript functions under a "blazor"
 * namespace, called by name: focusing elements, setting up and refreshing tables, downloading a
 * file, showing notifications and triggering clicks. Most pass their arguments through unchanged.
 * DownloadFile first copies the stream to a byte array, and ShowNotification lowercases the enum
 * name. The Task-returning methods await the interop call. ShowNotification and TriggerClick
 * discard the call's result, so the caller has nothing to await.
 */
using Microsoft.JSInterop;

namespace ZallaTor.Blazor.Extensions
{
    public static class JSRuntimeExtensions
    {
        /// <summary>
        /// The member name is lowercased and sent as the notification type, so Danger reaches
        /// JavaScript as "danger".
        /// </summary>
        public enum NotificationType
        {
            Default,
            Success,
            Warning,
            Danger
        }

        public static async Task FocusElementByIdAsync(this IJSRuntime _jsRuntime, string elementId)
        {
            await _jsRuntime.InvokeVoidAsync("blazor.focusElementById", elementId);
        }

        public static async Task FocusElementByClassAsync(this IJSRuntime _jsRuntime, string elementId)
        {
            await _jsRuntime.InvokeVoidAsync("blazor.focusElementByClass", elementId);
        }

        public static async Task SetDataTable(this IJSRuntime _jsRuntime, string tableId)
        {
            await _jsRuntime.InvokeVoidAsync("blazor.setDataTable", tableId);
        }

        /// <summary>
        /// Giving an api argument selects the setDataTableFromApi function instead of setDataTable.
        /// </summary>
        public static async Task SetDataTable(this IJSRuntime _jsRuntime, string tableId, string api)
        {
            await _jsRuntime.InvokeVoidAsync("blazor.setDataTableFromApi", tableId, api);
        }

        public static async Task RefreshDataTable(this IJSRuntime _jsRuntime, string tableId)
        {
            await _jsRuntime.InvokeVoidAsync("blazor.refreshDataTable", tableId);
        }

        public static async Task DownloadFile(this IJSRuntime _jsRuntime, string fileName, MemoryStream memoryStream) 
        {
            // ToArray copies the whole stream whatever its current Position, so the caller need
            // not rewind it.
            await _jsRuntime.InvokeVoidAsync("blazor.downloadFile", fileName, memoryStream.ToArray());
        }

        public static void ShowNotification(this IJSRuntime js, NotificationType type, string message)
        {
            // For example, Warning with "Saved" calls blazor.notification.show with "warning" and
            // "Saved".
            js.InvokeVoidAsync("blazor.notification.show", type.ToString().ToLower(), message);
        }

        public static void ShowError(this IJSRuntime js, string message) => ShowNotification(js, NotificationType.Danger, message);

        public static void ShowSuccess(this IJSRuntime js, string message) => ShowNotification(js, NotificationType.Success, message);

        public static void ShowWarning(this IJSRuntime js, string message) => ShowNotification(js, NotificationType.Warning, message);

        public static void ShowDefault(this IJSRuntime js, string message) => ShowNotification(js, NotificationType.Default, message);

        public static void TriggerClick(this IJSRuntime js, string element)
        {
            js.InvokeVoidAsync("blazor.actions.triggerClick", element);
        }
    }
}
