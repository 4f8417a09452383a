using Consumer.Conexao;
using Consumer.Dao;
using Consumer.Models;
using Consumer.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;

namespace Consumer
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });
            // Everything is a singleton, so the whole process shares one session, repository and
            // login page.
            builder.Services.AddSingleton<ConfiguracaoBanco>();
            builder.Services.AddSingleton<Conexao.Conexao>();
            builder.Services.AddSingleton<ConsumerRepository>();
            builder.Services.AddSingleton<Sessao>();
            builder.Services.AddSingleton<LoginPage>();
            // App takes AppShell in its constructor, so AppShell must be registered here for
            // UseMauiApp<App> to build.
            builder.Services.AddSingleton<AppShell>();
            return builder.Build();
        }
    }
}
