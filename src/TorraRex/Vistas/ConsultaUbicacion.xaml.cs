using TorraRex.Modelos;
using TorraRex.Utilidades;
using TorraRex.VistasModelos;


namespace TorraRex.Vistas;

public partial class ConsultaUbicacion : ContentPage
{
    public ConsultaUbicacion()
    {
        InitializeComponent();
        this.BindingContext = new ConsultaUbicacionModelo();

        // Focus waits for Loaded, since the Entry cannot take focus before the page is shown.
        Loaded += Iniciar;
    }

    //Se ejecuta cuando la pantalla se carga, da el foco al Entry
    void Iniciar(object sender, EventArgs e)
    {
        IngArtUbicLPN.Focus();
    }
}
