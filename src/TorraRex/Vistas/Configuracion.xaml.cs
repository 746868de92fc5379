/*
 * Page that builds its own ConfiguracionModelo as binding context, listens for
 * ConfiguracionMensaje messages, and runs the model's startup command every time it appears.
 */
using TorraRex.VistasModelos;
using CommunityToolkit.Mvvm.Messaging;

namespace TorraRex.Vistas;

public partial class Configuracion : ContentPage
{
    readonly ConfiguracionModelo viewModel;
    public Configuracion()
    {
        InitializeComponent();

        BindingContext = new ConfiguracionModelo();
        viewModel = BindingContext as ConfiguracionModelo;             

        WeakReferenceMessenger.Default.Register<ConfiguracionModelo.ConfiguracionMensaje>(this, (r, m) =>
        {
            var promptText = m.Value;
        });
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The returned task is not awaited, so the page finishes appearing while loading
        // continues.
        viewModel?.CargoAlInicioConf.ExecuteAsync("");
    }
}
