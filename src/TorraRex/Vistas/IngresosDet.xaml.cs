/*
 * Drives the detail screen for receiving one task. The constructor builds the view model from the
 * task's unified document id and subscribes to view-model messages that move focus between entry
 * fields or close the page. On load, Iniciar decides which LPN, expiry, lot and location controls
 * apply, then CargarLPN asks the REST service for the lines still pending and either reopens a
 * stored LPN or marks the task completed. The open LPN number is shared through the
 * "LPNenUsoINGRESO" preference, and OnDisappearing closes it on the server unless CerrarLPN or the
 * "SalirINGRESO" preference holds it open.
 */
using TorraRex.Utilidades;
using TorraRex.VistasModelos;
using TorraRex.Modelos;
using TorraRex.Servicios;
using CommunityToolkit.Mvvm.Messaging;


namespace TorraRex.Vistas;

public partial class IngresosDet : ContentPage
{
	/// <summary>
	/// The task being received; its document id, type, default location and quantity-entry flag
	/// drive the whole setup.
	/// </summary>
	private readonly ColTarea regIngreso;
    /// <summary>
    /// Read from preferences in CargarLPN; set to empty when the LPN is discarded or when no lines
    /// remain pending.
    /// </summary>
    private string LPNDocAbierto;
    /// <summary>
    /// Cleared only when the user refuses to discard an LPN that could not be reopened, so leaving
    /// the page then skips the server close.
    /// </summary>
    private bool CerrarLPN = true;
    public IngresosDet(ColTarea reg)
	{
        regIngreso = reg;
        try
        {
            InitializeComponent();
            BindingContext = new IngresosDetModelo(reg.IdDocUnif);
            Opciones.IsVisible = false;
            // The message value is comma-separated, but only the first token is used: it picks a
            // field to focus or closes the page, and unknown tokens do nothing.
            WeakReferenceMessenger.Default.Register<IngresosDetModelo.IngresosDetMensaje>(this, (r, m) =>
            {
                string[] Valores = m.Value.Split(",");
                if (Valores.Length > 0)
                {
                    switch (Valores[0])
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
                        case "F":
                            IngVencim.Focus();
                            break;
                        case "L":
                            IngLote.Focus();
                            break;
                        case "CerrarT":
                            Preferences.Set("ActSalirTAREAS", "S");
                            // Pops only when this page is on top, so a late message does not pop
                            // some other page pushed above it.
                            if (Navigation.NavigationStack.LastOrDefault() == this) this.Navigation.PopAsync();
                            break;
                    }
                }
            });
            // Setup that calls the server and sets focus waits for Loaded instead of running in
            // the constructor.
            this.Loaded += Iniciar;
        }
        catch (Exception ex)
        {
            // Only constructor errors are caught here; exceptions inside Iniciar are not handled.
            Pta.Mensaje("Error al Iniciar " + ex);
        }
    }
    private async void Iniciar(object sender, EventArgs e)
    {
        if (!Psi.ManejaLPN)
        {
            cmdAbrirLPN.IsVisible = false;
            cmdImpEtiq.IsVisible = false;
            cmdNuevaCerrarLPN.IsVisible = false;
            cmdVerLPN.IsVisible = false;
        }
        else
        {
            cmdNuevaCerrarLPN.Text = "Nueva LPN";
            IngLote.Text = "";
            //Forzar sólo Vencimiento
            if (Psi.UsaVencLote > 0)
            {
                IngVencim.IsVisible = true;
            }
            // Forzar sólo lote o vencimiento + lote
            if (Psi.UsaVencLote == 2)
            {
                IngLote.IsVisible = true;
            }
        }
        if (regIngreso.IdTipoDocumento == "IMP")
        {
            // IMP documents keep task closing disabled, and CargarLPN also skips re-enabling it
            // for them.
            cmdCerrarTarea.IsEnabled = false;
        }
        Mas.IsVisible = true;
        IngArticulo.Text = string.Empty;
        // When quantity cannot be typed, the entry is locked and prefilled so each read carries a
        // preset quantity.
        IngLectura.IsEnabled = regIngreso.DigitarCant;
        if (regIngreso.DigitarCant)
        {
            IngLectura.Text = "";
        }
        else
        {
            if (Mas.IsVisible)
            {
                IngLectura.Text = "1";
            }
            else
            {
                IngLectura.Text = "-1";
            }
        }
        // Location setup runs before the load sets initial focus, and CargarLPN may later move
        // focus to the LPN button.
        HabilitarUbicacion();
        await CargarLPN();
    }

    /// <summary>
    /// The location entry is shown only when UsaUbicWMS is 1. A default location is filled in and
    /// locked so reads go straight to the article; otherwise the user must type a location first.
    /// </summary>
    private void HabilitarUbicacion()
    {
        if (Psi.UsaUbicWMS != 1)
        {
            // No manejar fijas
            IngUbicacion.IsVisible = false;
            IngUbicacion.Text = "";
            IngArticulo.Focus();
        }
        else
        {
            // Si manejar Ubic fijas
            if (regIngreso.IdUbicacionDefecto == null || regIngreso.IdUbicacionDefecto == "")
            {
                IngUbicacion.Text = "";
                IngUbicacion.IsEnabled = true;
                IngUbicacion.Focus();
            }
            else
            {
                IngUbicacion.Text = regIngreso.IdUbicacionDefecto;
                IngUbicacion.IsEnabled = false;
                IngArticulo.Focus();
            }
        }
    }

    /// <summary>
    /// Only toggles the busy indicator that surrounds each server call.
    /// </summary>
    private void HabilitarControles(bool Habilitar)
    {
        EnProceso.IsVisible = Habilitar;
        EnProceso.IsRunning = Habilitar;
    }

    /// <summary>
    /// Example: for IdDocUnif 57 without LPN handling, the query is "IdDocUnif = 57 And (Cantidad -
    /// Lectura) &gt; 0 ". With LPN handling, fully read lines whose EstadoLPN is 1 are also
    /// returned.
    /// </summary>
    private async Task CargarLPN()
    {
        string vFiltro;
        if (Psi.ManejaLPN)
        {
            vFiltro = " And ((Cantidad - Lectura) > 0  Or EstadoLPN = 1 ) ";
        }
        else
        {
            vFiltro = " And (Cantidad - Lectura) > 0 ";
        }
        HabilitarControles(true);
        IEnumerable<ColTareaDet> lStDatos = await ApiRest.ConsColTareaDet("IdDocUnif = " + regIngreso.IdDocUnif + vFiltro, false, "");
        HabilitarControles(false);
        // A null or empty result means nothing is left to read, and the task is shown as
        // completed.
        if (lStDatos != null && lStDatos.Any())
        {
            Tarea.Text = regIngreso.Descripcion;
            // Verificar LPN abierto en INGRESOS
            if (Psi.ManejaLPN)
            {
                LPNDocAbierto = Preferences.Get("LPNenUsoINGRESO", "");
                if (LPNDocAbierto != null && LPNDocAbierto != "")
                {
                    LblLPN.Text = LPNDocAbierto;
                    HabilitarControles(true);
                    // Asks the server to reopen the stored LPN for this document; the check below
                    // treats a first result with Id 0 as success.
                    IEnumerable<LpnPallet> LpnDatos = await ApiRest.AbrirLpnIngreso(regIngreso.IdDocUnif, LPNDocAbierto);
                    HabilitarControles(false);
                    if (LpnDatos != null && LpnDatos.Any() && LpnDatos.FirstOrDefault().Id == 0)
                    {
                        // Encontró LPN
                        cmdNuevaCerrarLPN.Text = "Cerrar LPN";
                        IngUbicacion.IsEnabled = false;
                        cmdAbrirLPN.IsEnabled = false;
                        Preferences.Set("LPNenUsoINGRESO", LPNDocAbierto);
                        // The location comes from the LPN record and is locked, so every article
                        // read goes to that location.
                        IngUbicacion.Text = LpnDatos.FirstOrDefault().Ubicacion;
                        IngArticulo.Focus();
                    }
                    else
                    {
                        // If the user declines, the page is removed without discarding, and the
                        // stored LPN number remains for a later visit.
                        bool Si = await Pta.Pregunta("Descarta la LPN ?");
                        if (Si)
                        {
                            cmdNuevaCerrarLPN.Text = "Nueva LPN";
                            LPNDocAbierto = "";
                            Preferences.Set("LPNenUsoINGRESO", LPNDocAbierto);
                            LblLPN.Text = "";
                            cmdAbrirLPN.IsEnabled = true;
                            cmdNuevaCerrarLPN.Focus();
                        }
                        else
                        {
                            // Set before removing the page so that OnDisappearing, if it runs,
                            // does not close the kept LPN.
                            CerrarLPN = false;
                            Shell.Current.Navigation.RemovePage(this);
                        }
                    }
                }
                else
                {
                    cmdNuevaCerrarLPN.Text = "Nueva LPN";
                    cmdAbrirLPN.IsEnabled = true;
                    cmdNuevaCerrarLPN.Focus();
                }
            }
        }
        else
        {
            // No quedaron documentos pendientes
            RegIdArt.Text = "Tarea Completada";
            RegIdArt.FontAttributes = FontAttributes.Bold;
            if (regIngreso.IdTipoDocumento != "IMP")
            {
                cmdCerrarTarea.IsEnabled = true;
            }
            LPNDocAbierto = "";
            if (Psi.ManejaLPN)
            {
                cmdAbrirLPN.IsEnabled = true;
            }
        }
    }

    protected override async void OnDisappearing()
    {
        // Only the value "NO" skips closing; any other value, including a missing one, lets the
        // close proceed.
        string vSi = Preferences.Get($"SalirINGRESO", "");
        if (Psi.ManejaLPN && LblLPN.Text != null && LblLPN.Text != "" && CerrarLPN && vSi != "NO")
        {
            HabilitarControles(true);
            IEnumerable<LpnPallet> lStLPN = await ApiRest.CerrarLpnIngreso(regIngreso.IdDocUnif, LblLPN.Text);
            HabilitarControles(false);
            // The preference is cleared only on a non-null reply; otherwise the LPN stays stored,
            // and CargarLPN will try to reopen it next time.
            if (lStLPN != null)
            {
                Preferences.Set("LPNenUsoINGRESO", "");
            }
        }
        base.OnDisappearing();
    }

    void Vencim_Seleccion(System.Object sender, Microsoft.Maui.Controls.DateChangedEventArgs e)
    {
        // Choosing an expiry date moves the cursor straight to the lot entry.
        IngLote.Focus();
    }

    public void Dispose()
    {
        // Removes the messenger subscription made in the constructor.
        WeakReferenceMessenger.Default.Unregister<IngresosDetModelo.IngresosDetMensaje>(this);
    }

}
