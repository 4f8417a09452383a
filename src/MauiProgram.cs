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
            // The whole process shares one session and repository; each window gets its own shell
            // and login page.
            builder.Services.AddSingleton<ConfiguracaoBanco>();
            builder.Services.AddSingleton<Conexao.Conexao>();
            builder.Services.AddSingleton<ConsumerRepository>();
            builder.Services.AddSingleton<Sessao>();
            builder.Services.AddTransient<LoginPage>();
            // App asks for an AppShell for each window that it creates.
            builder.Services.AddTransient<AppShell>();
            return builder.Build();
        }
    }
}
