namespace TorraRex.Vistas;

using CommunityToolkit.Mvvm.Messaging;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.VistasModelos;

public partial class Transferencias : ContentPage
{
    /// <summary>
    /// Set before InitializeComponent so Iniciar and CargarLPN can read it.
    /// </summary>
    private readonly ColTarea regTransfer = null;

	public Transferencias(ColTarea reg)
	{
		regTransfer = reg;
        InitializeComponent();

        // Enlaza la lógica del VM (con los comandos).
        BindingContext = new TransferenciasModelo(reg.IdDocUnif);

        Opciones.IsVisible = false;

        // Pops only when this page is on top, so a late message does not pop another page.
        WeakReferenceMessenger.Default.Register<TransferenciasModelo.TransferenciasMensaje>(this, async (r, m) =>
        {
            if (m.Value == "Atras" && Navigation.NavigationStack.LastOrDefault() == this) await Navigation.PopAsync();
            if (m.Value == "CerrarTarea" && Navigation.NavigationStack.LastOrDefault() == this) await Navigation.PopAsync();
            // "Salir" goes to Login whatever page is on top.
            if (m.Value == "Salir") await Shell.Current.GoToAsync("/Login");
            if (m.Value == "IngLote_Focus")
            {
                // Devuelve el foco al ingreso del lote
                IngLote.Focus();
            }
            // "ActivaMas" and "DesactivaMas" turn the quantity entry on and off.
            if (m.Value == "ActivaMas")
            {
                IngLectura.IsEnabled = true;
            }
            if (m.Value == "DesactivaMas")
            {
                IngLectura.IsEnabled = false;
            }
        });


        // Eventos de la ventana
        Loaded += Iniciar;

    }

    /// <summary>
    /// Inicia el proceso cada vez que se carga la ventana.
    /// </summary>
    private async void Iniciar(object sender, EventArgs e)
    {
        Mas.IsVisible = true;
        IngArticulo.Text         = string.Empty;

        // When the quantity is not typed, the entry is disabled and prefilled; Mas was just made
        // visible, so the value is always "1".
        IngLectura.IsEnabled = regTransfer.DigitarCant;
        if(regTransfer.DigitarCant)
        {
            IngLectura.Text      = "";
        }
        else
        {
            IngLectura.Text = Mas.IsVisible ? "1" : "-1";
        }

        IngLote.Text = "";
        // UsaVencLote above 0 shows the expiry; 2 also shows the lot. These controls are only
        // turned on here, never hidden.
        if (Psi.UsaVencLote > 0) { IngVencim.IsVisible = true; IngVencim.IsEnabled = true; }
        if (Psi.UsaVencLote == 2) { IngLote.IsVisible = true; IngLote.IsEnabled = true; }

        HabilitarUbicacion();
        // ConfigureAwait(true) keeps the continuation on the UI thread, where CargarLPN sets
        // controls.
        await CargarLPN().ConfigureAwait(true);
    }

    /// <summary>
    /// Habilita el ingreso de la ubicacion.
    /// </summary>
    private void HabilitarUbicacion()
    {
        IngUbicacion.IsEnabled = true;
        IngUbicacion.Focus();
    }


    /// <summary>
    /// Presenta u oculta el indicador de proceso.
    /// </summary>
    private void HabilitarControles(Boolean Habilitar)
    {
        // Presenta el signo de habilitado a un proceso.
        EnProceso.IsVisible = Habilitar;
        EnProceso.IsRunning = Habilitar;
    }

    /// <summary>
    /// Pasa el foco al ingreso del lote al elegir el vencimiento.
    /// </summary>
    private void Vencim_Seleccion(System.Object sender, Microsoft.Maui.Controls.DateChangedEventArgs e)
    {
        IngLote.Focus();
    }


    private async Task CargarLPN()
    {
        // Carga el detalle de la tarea
        HabilitarControles(true);
        // The indicator is on only while the query runs; the title is set only when the task has
        // detail lines.
        IEnumerable<ColTareaDet> Resp = await ApiRest.ConsColTareaDet("IdDocUnif = " + regTransfer.IdDocUnif.ToString(), false, "");
        HabilitarControles(false);
        
        // Verifica respuesta.
        if (Resp != null && Resp.Any())
        {
            Tarea.Text = regTransfer.Descripcion;
        }

    }

    /// <summary>
    /// Pasa el foco al ingreso del articulo.
    /// </summary>
    private void EnfocarArticulo(object s, EventArgs e)
    {
        IngArticulo.Focus();
    }

    /// <summary>
    /// Pasa el foco al ingreso de la lectura.
    /// </summary>
    private void EnfocarLectura(object s, EventArgs e)
    {
        IngLectura.Focus();
    }

    /// <summary>
    /// Pasa el foco al ingreso del vencimiento.
    /// </summary>
    private void EnfocarVencim(object s, EventArgs e)
    {
        IngVencim.Focus();
    }

    /// <summary>
    /// Pasa el foco al ingreso del lote.
    /// </summary>
    private void EnfocarLote(object s, EventArgs e)
    {
        IngLote.Focus();
    }


}
