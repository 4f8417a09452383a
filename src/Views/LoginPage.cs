/*
 * Login screen with a company picker and user and password fields. Entrar validates the input,
 * authenticates, loads the chosen company's parameters, stores everything in Sessao and pushes
 * MesasPage. Companies load on each appearance, but only when a server preference key exists. A
 * toolbar item opens the configuration page.
 */
using Consumer.Conexao;
using Consumer.Models;
using Consumer.Dao;

namespace Consumer.Views;

public sealed class LoginPage : ConsumerPage
{
    private readonly ConfiguracaoBanco config;
    private readonly Picker empresas = new()
    {
        Title = "Empresa",
        ItemDisplayBinding = new Binding(nameof(Empresa.Nome))
    };

    public LoginPage(ConsumerRepository repository, Sessao sessao, ConfiguracaoBanco config)
        : base(repository, sessao, "Consumer")
    {
        this.config = config;

        var usuario = new Entry { Placeholder = "Usuário", ReturnType = ReturnType.Next };
        var senha = new Entry { Placeholder = "Senha", IsPassword = true, ReturnType = ReturnType.Go };
        var form = new VerticalStackLayout
        {
            Spacing = 22,
            MaximumWidthRequest = 520,
            HorizontalOptions = LayoutOptions.Fill
        };

        form.Add(Ui.Field("Empresa", empresas));
        form.Add(Ui.Field("Usuário", usuario));
        form.Add(Ui.Field("Senha", senha));
        form.Add(
            Action(
                "Entrar",
                async () =>
                {
                    if (empresas.SelectedItem is not Empresa empresa)
                        throw new InvalidOperationException("Selecione uma empresa.");

                    // The user name must contain non-space text; the password only needs to be
                    // non-empty.
                    if (string.IsNullOrWhiteSpace(usuario.Text) || string.IsNullOrEmpty(senha.Text))
                        throw new InvalidOperationException("Informe usuario e senha.");

                    // Clearing the user first means a failed attempt does not leave the previous
                    // user in the session.
                    Sessao.Usuario = null;
                    var logged = await Repository.LoginAsync(usuario.Text, senha.Text);

                    if (logged is null)
                        throw new InvalidOperationException("Usuario ou senha invalido.");

                    // The parameters are fetched before any session field is set; if this call
                    // throws, Empresa and Parametros keep their old values.
                    var p = await Repository.ParametrosAsync(empresa.Codigo);
                    Sessao.Empresa = empresa;
                    Sessao.Usuario = logged;
                    Sessao.Parametros = p;
                    Sessao.LimparPedido();
                    // The password is cleared so that returning to this page shows an empty field.
                    senha.Text = "";
                    await Navigation.PushAsync(new MesasPage(Repository, Sessao));
                }
            )
        );

        Body.Content = new ScrollView { Content = form };

        Tool("Configurações", () =>
            Navigation.PushAsync(new ConfiguracoesPage(Repository, Sessao, config)));
    }

    private async Task LoadCompanies()
    {
        // The selection is reset and an empty list is set before awaiting, so the picker is empty
        // while loading and after a failed load. The first company is selected when any exist.
        empresas.SelectedIndex = -1;
        empresas.ItemsSource = Array.Empty<Empresa>();
        empresas.ItemsSource = await Repository.EmpresasAsync();
        empresas.SelectedIndex = empresas.ItemsSource.Count > 0 ? 0 : -1;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await Run(async () =>
        {
            // Without either key nothing is loaded; returning from the configuration page raises
            // OnAppearing again, so companies load once a key has been saved.
            if (Preferences.Default.ContainsKey("ip_servidor") 
                || Preferences.Default.ContainsKey("IP"))
            {
                await LoadCompanies();
            }
        });
    }
}
