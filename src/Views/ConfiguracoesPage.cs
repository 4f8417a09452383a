/*
 * Edits the database server and name: one button saves them and tests the connection, the other
 * saves them and closes the page.
 */
using Microsoft.Maui; using Microsoft.Maui.Controls;

using Consumer.Conexao; using Consumer.Dao; using Consumer.Models;
namespace Consumer.Views;
public sealed class ConfiguracoesPage : ConsumerPage
{
    public ConfiguracoesPage(ConsumerRepository repository, Sessao sessao, ConfiguracaoBanco config) : base(repository, sessao, "Configurações")
    {
        var servidor = new Entry { Text = config.Servidor, Placeholder = "Servidor ou IP", Keyboard = Keyboard.Url };
        var banco = new Entry { Text = config.Banco, Placeholder = "BancoGerencial" };
        Body.Content = new ScrollView { Content = new VerticalStackLayout { Spacing = 24, MaximumWidthRequest = 560, Children = 
        { Ui.Field("IP do servidor", servidor), Ui.Field("Banco de dados", banco) } } };
        // Settings are saved before TestarAsync runs, so they stay saved whatever the test result.
        // The success alert shows only if TestarAsync does not throw. Null field text is saved as
        // an empty string.
        Footer.Add(Action("Testar conexão", async()=>{await config.SalvarAsync(servidor.Text??"",banco.Text??"");await Repository.TestarAsync();await DisplayAlert("Conexão","Conexão realizada com sucesso.","OK");}, true));
        Footer.Add(Action("Salvar configurações", async()=>{await config.SalvarAsync(servidor.Text??"",banco.Text??"");await Navigation.PopAsync();}));
    }
}
