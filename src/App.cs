using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Consumer
{
    public partial class App : Application
    {
        private readonly IServiceProvider services;

        public App(IServiceProvider services)
        {
            InitializeComponent();
            // Each window gets a shell of its own from the DI container, since a page can belong
            // to one window only.
            this.services = services;
            UserAppTheme = AppTheme.Light;
        }

        protected override Window CreateWindow(Microsoft.Maui.IActivationState? activationState) => new Window(services.GetRequiredService<AppShell>());
    }
}
