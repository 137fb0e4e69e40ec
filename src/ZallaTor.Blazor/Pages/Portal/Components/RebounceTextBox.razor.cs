/*
 * Debounces search input. Each change to SearchValue disposes any pending timer and starts a new
 * one of RebounceRate milliseconds, and OnSearch is raised only when a timer elapses with no
 * further change. With the default 400, typing "a" and then "ab" 150 ms apart raises OnSearch
 * once, with "ab".
 */
using System;
using Timer = System.Timers.Timer;
using Microsoft.AspNetCore.Components;

namespace ZallaTor.Blazor.Pages.Portal.Components
{
    public partial class RebounceTextBox
    {
        [Parameter] public EventCallback<string> OnSearch { get; set; }
        [Parameter] public EventCallback OnClear { get; set; }
        [Parameter] public string Id { get; set; }
        [Parameter] public string Label { get; set; } = "";
        [Parameter] public int RebounceRate { get; set; } = 400;
        private Microsoft.FluentUI.AspNetCore.Components.FluentSearch searchBox;
        private string searchValue = string.Empty;
        private string SearchValue
        {
            get { return searchValue; }
            set
            {
                // Assigning equal text is ignored, so it neither restarts nor starts a timer.
                if (value != searchValue)
                {
                    searchValue = value;
                    DisposeTimer();

                    timer = new Timer(RebounceRate);
                    timer.Elapsed += TimerElapsed_TickAsync;
                    timer.Enabled = true;
                    timer.Start();
                }
            }
        }
        async void TimerElapsed_TickAsync(Object sender, EventArgs e)
        {
            DisposeTimer();
            // The timer fires on a thread-pool thread, so the callback is marshalled through
            // InvokeAsync onto the component's dispatcher.
            await InvokeAsync(() => OnSearch.InvokeAsync(SearchValue));
        }
        void DisposeTimer()
        {
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Elapsed -= TimerElapsed_TickAsync;
                timer.Dispose();
                timer = null;
            }
        }
        async void HandleClear()
        {
            if (String.IsNullOrWhiteSpace(SearchValue))
            {
                return;
            }
            DisposeTimer();
            await OnClear.InvokeAsync();
            // Writes the backing field rather than the property, so clearing here starts no new
            // timer.
            searchValue = String.Empty;
            StateHasChanged();
        }
        public void ClearText() 
        {
            // Goes through the property, so non-empty text is cleared and OnSearch follows with an
            // empty string after RebounceRate ms.
            SearchValue = "";
        }
        Timer timer;
    }
}
