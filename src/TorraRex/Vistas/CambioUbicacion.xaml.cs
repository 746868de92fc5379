/*
 * Sets up a page bound to a new CambioUbicacionModelo and colors its Opciones element from app
 * resources.
 */
using TorraRex.VistasModelos;

namespace TorraRex.Vistas;

public partial class CambioUbicacion : ContentPage
{
    public CambioUbicacion()
    {
        InitializeComponent();
        BindingContext = new CambioUbicacionModelo();

        // Must follow InitializeComponent so Opciones exists; throws if the key is missing or its
        // value isn't a Color.
        Opciones.BackgroundColor = (Color)Application.Current.Resources["BarraFondoColor"];
    }
}
