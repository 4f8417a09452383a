/*
 * Builds the root shell with one login entry at the "login" route, using the injected login page.
 */
using Consumer.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Consumer
{
    public partial class AppShell : Shell
    {
        public AppShell(LoginPage login)
        {
            InitializeComponent();
            Items.Add(new ShellContent { Title = "Consumer", Route = "login", Content = login });
        }
    }
}
