/*
 * Builds its view model from the given parameter string, binds the activity indicator's running
 * and visible state to the view model's busy flag, lists the view model's items to save, and
 * passes each new camera scan result to the view model.
 */
using TorraRex.VistasModelos;

namespace TorraRex.Vistas;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NroSerieIngreso : ContentPage
{
    public NroSerieIngreso() : this("") { }
    public NroSerieIngreso(string parametros)
    {
        InitializeComponent();
        Loaded += async (s, e) => await Utilidades.Sistema.ValidarLicencia("RenvenixWms");
        var vm = new NroSerieIngresoModelo(parametros);
        BindingContext = vm;

        EnProceso.SetBinding(ActivityIndicator.IsRunningProperty, nameof(NroSerieIngresoModelo.EnProceso));
        EnProceso.SetBinding(VisualElement.IsVisibleProperty, nameof(NroSerieIngresoModelo.EnProceso));

        NroSerieleido.ItemsSource = vm.ListaGrabar;
        MyCamBarcodeScanner.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(MyCamBarcodeScanner.Result))
            {
                vm.SearchResultFoundAsync(MyCamBarcodeScanner.Result);
            }
        };
    }
    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the back press as handled, so the page stays open.
        return true;
    }
}
