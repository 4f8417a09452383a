using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Consumer
{
    public partial class App : Application
    {
        private readonly AppShell shell;

        public App(AppShell shell)
        {
            InitializeComponent();
            // The shell arrives from the DI container as a singleton, so each window reuses this
            // one instance.
            this.shell = shell;
            UserAppTheme = AppTheme.Light;
        }

        protected override Window CreateWindow(Microsoft.Maui.IActivationState? activationState) => new Window(shell);
    }
}
