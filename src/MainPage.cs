/*
 * Counts button clicks, showing the total on the button and announcing it to screen readers.
 */
using System;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;

namespace Consumer
{
    public partial class MainPage : ContentPage
    {
        int count = 0;

        public MainPage() => InitializeComponent();

        private void OnCounterClicked(object? sender, EventArgs e)
        {
            count++;
            // Singular wording is used only when the count is exactly one.
            CounterBtn.Text = count == 1 ? $"Clicked {count} time" : $"Clicked {count} times";
            SemanticScreenReader.Announce(CounterBtn.Text);
        }
    }
}
