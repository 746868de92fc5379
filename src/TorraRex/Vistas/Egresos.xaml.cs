/*
 * Drives focus and navigation for an outbound-goods page whose bound model is built from a task
 * record, a control object and a zones flag. The model talks to the page through messenger
 * messages: the first comma-separated token picks which entry gets focus or whether to leave the
 * page. Loading sets the starting focus, and Dispose drops the subscription.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Graphics;

namespace TorraRex.Vistas;

public partial class Egresos : ContentPage
{
    public Egresos(Modelos.ColTarea reg, Modelos.ControlTareaEgreso control, bool conZonas)
    {
        try
        {
            InitializeComponent();

            BindingContext = new VistasModelos.EgresosModelo(reg, control, conZonas);

            WeakReferenceMessenger.Default.Register<VistasModelos.EgresosModelo.EgresosMensaje>(this, (r, m) =>
            {
                string[] b = m.Value.Split(",");

                // Only the first token is read, and unknown tokens fall through with no action.
                switch (b[0])
                {
                    case "U":
                        IngUbicacion.Focus();
                        break;

                    case "A":
                        IngArticulo.Focus();
                        break;

                    case "C":
                        IngLectura.Focus();
                        break;
                    case "SelecReg":
                        IngArticulo.Text = "";
                        IngArticulo.Focus();
                        break;

                    case "LiberarT":
                        // The page is popped only when it is on top of the stack, so a message
                        // that arrives after navigating away leaves other pages alone.
                        if (Navigation.NavigationStack.LastOrDefault() == this) Navigation.PopAsync();
                        break;

                    case "CerrarT":
                        // The preference is written before the check, so it is stored even when
                        // the page is not popped.
                        Preferences.Set("ActSalirTAREAS", "S");
                        if (Navigation.NavigationStack.LastOrDefault() == this) Navigation.PopAsync();
                        break;
                }
            });

            Loaded += Iniciar;
        }
        catch (Exception ex)
        {
            Utilidades.Pta.Mensaje("Error al Iniciar " + ex);
        }
    }

    private void Iniciar(object sender, EventArgs e)
    {
        // An orange location entry means focus starts there; any other color starts at the article
        // entry.
        if (IngUbicacion.BackgroundColor == Colors.Orange)
        {
            IngUbicacion.Focus();
        }
        else
        {
            IngArticulo.Focus();
        }
    }

    public void Dispose()
    {
        // This undoes the constructor's registration, so later messages no longer reach this page.
        WeakReferenceMessenger.Default.Unregister<VistasModelos.EgresosModelo.EgresosMensaje>(this);
    }
}
