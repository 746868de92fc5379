using TorraRex.VistasModelos;

namespace TorraRex.Vistas;

public partial class CambioUbicacion : ContentPage
{
    public CambioUbicacion()
    {
        InitializeComponent();

        Opciones.BackgroundColor = (Color)Application.Current.Resources["BarraFondoColor"];
    }
}
