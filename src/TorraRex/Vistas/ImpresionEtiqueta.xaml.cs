/*
 * Builds a label-printing page on its own view model and moves keyboard focus to the quantity
 * field, article field or print button when the view model sends a message naming one; focus
 * starts on the article field, and each appearance reruns the load command.
 */
using CommunityToolkit.Mvvm.Messaging;
using TorraRex.VistasModelos;

namespace TorraRex.Vistas;

public partial class ImpresionEtiqueta : ContentPage
{
    
    private readonly ImpresionEtiquetaModelo viewModel;
    public ImpresionEtiqueta()
    {
        InitializeComponent();

        BindingContext = new ImpresionEtiquetaModelo();
        viewModel = BindingContext as ImpresionEtiquetaModelo;

        WeakReferenceMessenger.Default.Register<ImpresionEtiquetaModelo.ImpresionEtiquetaMensaje>(this, (r, m) =>
        {
            // A message value other than these three codes leaves focus unchanged.
            switch (m.Value)
            {
                case "Cant":
                    IngCantidad.Focus();
                    break;
                case "Art":
                    IngArticulo.Focus();
                    break;
                case "Imp":
                    btnImprimirCPCL.Focus();
                    break;
            }
        });
        this.Loaded += ImpresionEtiquetaPage_Loaded;
    }

    private void ImpresionEtiquetaPage_Loaded(object sender, EventArgs e)
    {
        IngArticulo.Focus();
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
            
        // The returned task is not awaited, so the page finishes appearing while data may still be
        // loading.
        viewModel?.LoadDataCommand.ExecuteAsync(""); 
    }
}
