/*
 * Shows the table panel: a list of Mesa entries from the repository, filtered by the selected
 * FiltroMesa segment and the search text, shown as a grid or a list, where choosing a table starts
 * an order and opens SecoesPage. A refresh loads the list, rebuilds painel through
 * PainelMesas.Criar and calls AplicarFiltro, which syncs painel into the bound visiveis
 * collection. While the page is visible, a 10-second dispatcher timer runs background refreshes. A
 * semaphore and a version counter stop refreshes from overlapping or from applying results after
 * the page has gone. MesaControles builds the segmented radio buttons and the equal-width strips
 * that hold them.
 */
using System.Collections.ObjectModel;
using Consumer.Dao;
using Consumer.Models;
using System.Linq;

namespace Consumer.Views;

public sealed class MesasPage : ConsumerPage
{
    private readonly CollectionView mesas;
    /// <summary>
    /// Bound once as ItemsSource and never replaced, so filtering changes its contents in place
    /// through PainelMesas.Sincronizar.
    /// </summary>
    private readonly ObservableCollection<MesaPainel> visiveis = [];
    private readonly SearchBar busca;
    private readonly GridItemsLayout grade;
    private readonly RadioButton todas;
    private readonly RadioButton ocupadas;
    private readonly RadioButton conta;
    /// <summary>
    /// Lets one refresh run at a time: timer refreshes give up if it is held, while user refreshes
    /// wait for it.
    /// </summary>
    private readonly SemaphoreSlim refreshLock = new(1, 1);
    private IDispatcherTimer? refreshTimer;
    /// <summary>
    /// Last list the repository returned, used to skip unchanged refreshes and to find the chosen
    /// table in AbrirMesaAsync.
    /// </summary>
    private List<Mesa>? ultimaLista;
    private List<MesaPainel> painel = [];
    private FiltroMesa filtro;
    private bool emGrade = true, ativa;
    /// <summary>
    /// Incremented on every appear and disappear; a refresh that sees a different value than it
    /// captured drops its result.
    /// </summary>
    private int versao;

    public MesasPage(ConsumerRepository repository, Sessao sessao) : base(repository, sessao, "Mesas")
    {
        busca = new SearchBar
        {
            Placeholder = "Mesa ou cliente",
            HeightRequest = 44, FontSize = 14,
            BackgroundColor = Colors.White, TextColor = Ui.Ink, PlaceholderColor = Ui.Muted
        };
        grade = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical)
        {
            HorizontalItemSpacing = 8,
            VerticalItemSpacing = 8
        };
        mesas = new CollectionView
        {
            SelectionMode = SelectionMode.Single,
            ItemsLayout = grade,
            ItemsSource = visiveis,
            ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset,
            ItemTemplate = new DataTemplate(() => new MesaView(emGrade)),
            EmptyView = Ui.Label("Nenhuma mesa nesta visualização", 15, true, Ui.Muted)
        };
        // Clearing the selection lets the same table be tapped again; the event that the clearing
        // raises has no selection and returns at the type check.
        mesas.SelectionChanged += async (_, args) =>
        {
            if (args.CurrentSelection.FirstOrDefault() is not MesaPainel mesa) return;
            mesas.SelectedItem = null;
            await Run(() => AbrirMesaAsync(mesa));
        };
        Body.Content = mesas;
        // Four columns from a width of 600 up, so a width of 599 gives 3 and 600 gives 4.
        Body.SizeChanged += (_, _) => grade.Span = Body.Width >= 600 ? 4 : 3;
        Header.Add(Ui.Label($"{sessao.Empresa?.Nome}  ·  {sessao.Usuario?.Nome}", 13, false, Ui.Muted));
        // A fresh group name keeps these three buttons exclusive only among themselves, apart from
        // every other radio group.
        var grupo = Guid.NewGuid().ToString();
        todas = MesaControles.Segmento("Todas", grupo, FiltroMesa.Todas);
        ocupadas = MesaControles.Segmento("Ocupadas", grupo, FiltroMesa.Ocupadas);
        conta = MesaControles.Segmento("Conta", grupo, FiltroMesa.Conta);
        todas.IsChecked = true;
        foreach (var button in new[] { todas, ocupadas, conta })
            button.CheckedChanged += (_, args) =>
            {
                if (!args.Value) return;
                // Value holds the FiltroMesa given to Segmento.
                filtro = (FiltroMesa)button.Value!;
                AplicarFiltro();
            };
        Header.Add(MesaControles.Faixa(todas, ocupadas, conta));
        var visualizacaoGrupo = Guid.NewGuid().ToString();
        var gradeButton = MesaControles.Segmento("Grade", visualizacaoGrupo, true, "icon_layout_grid.png");
        var listaButton = MesaControles.Segmento("Lista", visualizacaoGrupo, false, "icon_receipt_text.png");
        // The view mode is kept in preferences, defaulting to "grade" on first use.
        gradeButton.IsChecked = Preferences.Default.Get("mesas_visualizacao", "grade") == "grade";
        listaButton.IsChecked = !gradeButton.IsChecked;
        foreach (var button in new[] { gradeButton, listaButton })
            button.CheckedChanged += (_, args) =>
            {
                if (args.Value) AlterarModo((bool)button.Value!);
            };
        // IsChecked was set before the handlers were attached, so the saved mode is applied by
        // calling this directly.
        AlterarModo(gradeButton.IsChecked);
        var linha = new Grid { ColumnSpacing = 8 };
        linha.ColumnDefinitions = [new(GridLength.Star), new(96)];
        var visualizacoes = MesaControles.Faixa(gradeButton, listaButton);
        linha.Add(busca);
        linha.Add(visualizacoes);
        Grid.SetColumn(visualizacoes, 1);
        Header.Add(linha);
        busca.TextChanged += (_, _) => AplicarFiltro();
        Tool("Atualizar", Refresh);
        // Clears the user and the pending order before returning to the root page.
        Tool("Sair", async () => { Sessao.Usuario = null; Sessao.LimparPedido(); await Navigation.PopToRootAsync(); });
    }

    private void AlterarModo(bool novaGrade)
    {
        emGrade = novaGrade;
        mesas.SelectedItem = null;
        // The grid layout object is reused so it keeps the span set by SizeChanged; the list
        // layout is created anew.
        mesas.ItemsLayout = !emGrade
            ? new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 8 }
            : grade;
        // The template reads emGrade when each view is built, so it is replaced to rebuild items
        // in the new mode.
        mesas.ItemTemplate = new DataTemplate(() => new MesaView(emGrade));
        Preferences.Default.Set("mesas_visualizacao", emGrade ? "grade" : "lista");
        AplicarFiltro();
    }

    private void AplicarFiltro() =>
        PainelMesas.Sincronizar(visiveis, PainelMesas.Filtrar(painel, filtro, busca.Text));

    private async Task AbrirMesaAsync(MesaPainel escolhida)
    {
        // Refreshes first so the match below uses current data, not what was on screen.
        await Refresh();
        var chave = PainelMesas.Chave(escolhida.Numero);
        var mesa = ultimaLista?.FirstOrDefault(x => string.Equals(
            PainelMesas.Chave(x.Numero), chave, StringComparison.OrdinalIgnoreCase));
        // A table that is not in the list must have a numeric key from 1 to Parametros.Mesas; with
        // 10 tables, key "12" throws.
        if (mesa is null && (!int.TryParse(chave, out var numero) || numero < 1 ||
                             numero > Sessao.Parametros.Mesas))
            throw new InvalidOperationException("Mesa fora da quantidade configurada.");
        Sessao.LimparPedido();
        Sessao.Mesa = mesa?.Numero ?? escolhida.Numero;
        Sessao.Cliente = mesa?.Cliente ?? "";
        if (mesa is null && Sessao.Parametros.PedeCliente)
        {
            var nome = await DisplayPromptAsync("Nome do cliente", "Mesa " + Sessao.Mesa,
                "Confirmar", "Cancelar");
            // A cancelled prompt returns null, which drops the order just started and stays on
            // this page.
            if (nome is null) { Sessao.LimparPedido(); return; }
            Sessao.Cliente = nome.Trim();
        }
        await Navigation.PushAsync(new SecoesPage(Repository, Sessao));
    }

    private Task Refresh() => RefreshAsync(false);

    private async Task RefreshAsync(bool background)
    {
        var atual = versao;
        if (background)
        {
            // A zero timeout returns false at once if another refresh holds the lock, so timer
            // ticks never queue.
            if (!await refreshLock.WaitAsync(0)) return;
        }
        else await refreshLock.WaitAsync();
        try
        {
            if (!ativa || atual != versao)
                return;
            var lista = await Repository.MesasAsync(Sessao.CodEmp);
            // Checked again after the await, since the page may have disappeared or reappeared
            // during the repository call.
            if (!ativa || atual != versao)
                return;
            // An equal list leaves the panel and labels untouched; the first refresh always builds
            // since ultimaLista starts null.
            if (ultimaLista is not null && ultimaLista.SequenceEqual(lista))
                return;
            var nova = PainelMesas.Criar(Sessao.Parametros.Mesas, lista);
            ultimaLista = lista;
            painel = nova;
            // Todas counts every panel entry, Ocupadas counts what the repository returned, and
            // Conta counts those with PediuConta set.
            todas.Content = $"Todas ({nova.Count})";
            ocupadas.Content = $"Ocupadas ({lista.Count})";
            conta.Content = $"Conta ({lista.Count(x => x.PediuConta)})";
            AplicarFiltro();
        }
        finally { refreshLock.Release(); }
    }

    /// <summary>
    /// Skips ticks while the page is inactive or Working is set; exceptions are swallowed because
    /// nothing awaits this async void handler.
    /// </summary>
    private async void AutoRefresh(object? sender, EventArgs e)
    {
        if (!ativa || Working) return;
        try { await RefreshAsync(true); }
        catch (Exception) { }
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        ativa = true;
        // Raising the version makes any refresh still running from an earlier visit drop its
        // result.
        var atual = ++versao;
        // Stopping first keeps a repeated OnAppearing from leaving a second timer ticking.
        StopRefreshTimer();
        refreshTimer = Dispatcher.CreateTimer();
        refreshTimer.Interval = TimeSpan.FromSeconds(10);
        refreshTimer.IsRepeating = true;
        refreshTimer.Tick += AutoRefresh;
        await Run(Refresh);
        // The timer starts only if the page was not left, or shown again, during the first
        // refresh.
        if (ativa && atual == versao) refreshTimer?.Start();
    }
    protected override void OnDisappearing()
    {
        ativa = false;
        versao++;
        StopRefreshTimer();
        base.OnDisappearing();
    }

    private void StopRefreshTimer()
    {
        if (refreshTimer is null) return;
        refreshTimer.Stop();
        // Detaching the handler means a stopped timer cannot reach this page again.
        refreshTimer.Tick -= AutoRefresh;
        refreshTimer = null;
    }
}

public static class MesaControles
{
    /// <summary>
    /// Returns a radio button drawn as a bordered segment whose Value is valor, with an optional
    /// icon in place of the text.
    /// </summary>
    public static RadioButton Segmento(string texto, string grupo, object valor, string? icone = null)
    {
        var radio = new RadioButton { Content = texto, GroupName = grupo, Value = valor };
        radio.MinimumHeightRequest = 44;
        radio.MinimumWidthRequest = 44;
        radio.HorizontalOptions = LayoutOptions.Fill;
        Border? surface = null;
        Label? caption = null;
        // Does nothing until the control template has built surface, and is called again on every
        // check change.
        void Aparencia()
        {
            if (surface is null) return;
            surface.BackgroundColor = radio.IsChecked ? Ui.Background : Colors.White;
            surface.Stroke = radio.IsChecked ? Ui.Primary : Ui.Line;
            if (caption is not null) caption.TextColor = radio.IsChecked ? Ui.Blue : Ui.Muted;
        }
        radio.ControlTemplate = new ControlTemplate(() =>
        {
            caption = Ui.Label("", 12, true);
            caption.HorizontalTextAlignment = TextAlignment.Center;
            caption.VerticalTextAlignment = TextAlignment.Center;
            caption.MaxLines = 2;
            // Binding to Content makes the count text set in RefreshAsync show up; with an icon
            // the caption is built but not shown.
            caption.SetBinding(Label.TextProperty, new Binding("Content", source: radio));
            surface = new Border
            {
                StrokeThickness = 1,
                HeightRequest = 44,
                Padding = 4,
                StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle { CornerRadius = 6 },
                Content = icone is null ? caption : new Image
                {
                    Source = icone, WidthRequest = 20, HeightRequest = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                }
            };
            Aparencia();
            return surface;
        });
        radio.CheckedChanged += (_, _) => Aparencia();
        SemanticProperties.SetDescription(radio, texto);
        ToolTipProperties.SetText(radio, texto);
        return radio;
    }
    /// <summary>
    /// Puts each button in its own star column in argument order, so all buttons share the width
    /// equally.
    /// </summary>
    public static Grid Faixa(params RadioButton[] botoes)
    {
        var grade = new Grid { ColumnSpacing = 4 };
        foreach (var botao in botoes)
        {
            var coluna = grade.ColumnDefinitions.Count;
            grade.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            grade.Add(botao);
            Grid.SetColumn(botao, coluna);
        }
        return grade;
    }
}
