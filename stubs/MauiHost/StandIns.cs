// Stands in for the MAUI platform: handlers whose platform views are plain objects, and the
// services that those handlers' MauiContext hands to the package.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace MauiHost;

sealed class WindowStandIn() : ElementHandler<IWindow, object>(new PropertyMapper<IWindow, WindowStandIn>())
{
    protected override object CreatePlatformElement() => new();
}

sealed class ViewStandIn() : ViewHandler<IView, object>(new PropertyMapper<IView, ViewStandIn>())
{
    protected override object CreatePlatformView() => new();
}

/// <summary>
/// The app's services, plus the keyed dialog delegates that the package looks up when a window
/// subscribes to alerts.
/// </summary>
sealed class HostServices(IServiceProvider app, Dialogs dialogs) : IKeyedServiceProvider
{
    public object? GetService(Type serviceType) => app.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)dialogs.Alert,
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)dialogs.ActionSheet,
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)dialogs.Prompt,
        _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
    };

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}.");
}
