/*
 * Sets up the device. It saves the REST service URL, synchronizes with the service, and lets the
 * user pick a company and an equipment from local data to save as this device's. CargoAlInicio
 * restores saved preferences and, when the local database is marked as created, loads the company
 * and equipment lists. HabConf turns on only when the company list has at least one entry, whether
 * at start or after a successful Sincronizar. Configurar goes through GuardarEquipo, which loads
 * the equipment's parameters before writing any preference, and then reloads the parameters and
 * opens the login page.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;
using TorraRex.Vistas;

namespace TorraRex.VistasModelos;

public class ConfiguracionModelo : MvvmHelpers.BaseViewModel
{
    bool proc;
    /// <summary>
    /// Setting EnProceso also sets HabSinc to its opposite, so sync is disabled while work runs.
    /// </summary>
    public bool EnProceso { get => proc; set { SetProperty(ref proc, value); HabSinc = !value; } }

    bool hsinc = true;
    public bool HabSinc { get => hsinc; set => SetProperty(ref hsinc, value); }

    bool hconf;
    public bool HabConf { get => hconf; set => SetProperty(ref hconf, value); }

    string url;
    public string IngUrlApiRest { get => url; set => SetProperty(ref url, value); }

    string andid;
    public string AndroidID { get => andid; set => SetProperty(ref andid, value); }

    string lemp;
    public string LblEmpresa { get => lemp; set => SetProperty(ref lemp, value); }

    string lequ;
    public string LblEquipo { get => lequ; set => SetProperty(ref lequ, value); }

    bool tarj;
    public bool EncIngTarjeta { get => tarj; set => SetProperty(ref tarj, value); }

    // Lista de URLs: nada la carga todavía, se muestra solo el Entry
    ObservableCollection<string> lurl;
    /// <summary>
    /// Setting the list picks the URL input: a picker when it has items, the entry otherwise,
    /// because VerUrlIpPicker keeps VerUrlIpEntry as its opposite.
    /// </summary>
    public ObservableCollection<string> ListaUrlIp { get => lurl; set { SetProperty(ref lurl, value); VerUrlIpPicker = value?.Count > 0; } }

    string surl;
    public string ListaUrlIpSelectItem { get => surl; set => SetProperty(ref surl, value); }

    bool vpick;
    public bool VerUrlIpPicker { get => vpick; set { SetProperty(ref vpick, value); VerUrlIpEntry = !value; } }

    bool ventry = true;
    public bool VerUrlIpEntry { get => ventry; set => SetProperty(ref ventry, value); }

    List<Empresa> lemps;
    public List<Empresa> ListaEmp { get => lemps; set => SetProperty(ref lemps, value); }

    Empresa semp;
    public Empresa ListaEmpSelectItem { get => semp; set => SetProperty(ref semp, value); }

    List<Equipo> lequs;
    public List<Equipo> ListaEquipo { get => lequs; set => SetProperty(ref lequs, value); }

    Equipo sequ;
    public Equipo ListaEquipoSelectItem { get => sequ; set => SetProperty(ref sequ, value); }

    public IAsyncRelayCommand CargoAlInicioConf => new AsyncRelayCommand(CargoAlInicio);
    public IAsyncRelayCommand Sincronizar_Click => new AsyncRelayCommand(Sincronizar);
    public IAsyncRelayCommand Configurar_Click => new AsyncRelayCommand(Configurar);
    public ICommand Salir_Click => new Command(Salir);
    /// <summary>
    /// A company change reloads its equipment list, passing id 0 as the one to select.
    /// </summary>
    public ICommand ListaEmpSelecIndexChagCommand => new Command(() => CargarEquipos(0));
    /// <summary>
    /// Picking a URL copies it into the entry; a null pick keeps the typed text.
    /// </summary>
    public ICommand ListaUrlIpSelecIndexChagCommand => new Command(() => IngUrlApiRest = ListaUrlIpSelectItem ?? IngUrlApiRest);

    async Task CargoAlInicio()
    {
        IngUrlApiRest = Preferences.Get("UrlApiRest", "");
        EncIngTarjeta = Preferences.Get("IngTarjeta", false);
        AndroidID = Sistema.ObtenerIdEquipoAndroid();
        MostrarActual();
        if (Preferences.Get("BaseDatosCreada", false)) CargarEmpresas();
        await Task.CompletedTask;
    }

    // Muestra la empresa y el equipo configurados
    void MostrarActual()
    {
        // Nothing is read before the local database is marked as created, and the equipment is
        // looked up only when the company was found; otherwise the labels show "Sin Configurar".
        var emp = Preferences.Get("BaseDatosCreada", false) ? Empresa.ConsEmpresa("IdEmpresa = " + Preferences.Get("IdEmpresa", 0))?.FirstOrDefault() : null;
        var equ = emp == null ? null : Equipo.ConsEquipo("IdEquipo = " + Preferences.Get("IdEquipo", 0))?.FirstOrDefault();
        LblEmpresa = "Empresa: " + (emp?.Descripcion ?? "Sin Configurar");
        LblEquipo = "Equipo: " + (equ?.Descripcion ?? "Sin Configurar");
    }

    void CargarEmpresas()
    {
        ListaEmp = Empresa.ConsEmpresa("", "IdEmpresa") ?? new List<Empresa>();
        // Preselects the saved company, then its saved equipment through CargarEquipos.
        int pos = Empresa.PosEmpresa(ListaEmp, Preferences.Get("IdEmpresa", 0));
        ListaEmpSelectItem = pos >= 0 ? ListaEmp[pos] : null;
        CargarEquipos(Preferences.Get("IdEquipo", 0));
        // Configure is enabled only when at least one company is loaded.
        HabConf = ListaEmp.Count > 0;
    }

    void CargarEquipos(int idEquipo)
    {
        // With no company selected the equipment list is empty, and a null query result also gives
        // an empty list, so the Count and index calls that follow have a list to work on.
        ListaEquipo = ListaEmpSelectItem == null ? new List<Equipo>() : Equipo.ConsEquipo("IdEmpresa = " + ListaEmpSelectItem.IdEmpresa, "IdEquipo") ?? new List<Equipo>();
        int pos = Equipo.PosEquipo(ListaEquipo, idEquipo);
        ListaEquipoSelectItem = pos >= 0 ? ListaEquipo[pos] : null;
    }

    async Task Sincronizar()
    {
        if (string.IsNullOrWhiteSpace(IngUrlApiRest))
        {
            await Pta.MensajeAsync("Ingrese la URL del Servicio Web");
            return;
        }
        // The URL is saved before syncing, so it is kept even if sync fails; GuardarEquipo later
        // reads it from preferences.
        Preferences.Set("UrlApiRest", IngUrlApiRest.Trim());
        EnProceso = true;
        bool b = await Sistema.SincronizarInicio(IngUrlApiRest.Trim());
        EnProceso = false;
        if (!b)
        {
            // A failed sync disables Configurar until a later sync loads companies.
            HabConf = false;
            await Pta.MensajeAsync("No se pudo Sincronizar con el Servicio Web");
            return;
        }
        // Companies are loaded before MostrarActual refreshes the labels.
        CargarEmpresas();
        MostrarActual();
    }

    async Task Configurar()
    {
        if (ListaEmpSelectItem == null || ListaEquipoSelectItem == null)
        {
            // The company is checked first, so only one message appears.
            await Pta.MensajeAsync(ListaEmpSelectItem == null ? "Seleccione una Empresa" : "Seleccione un Equipo");
            return;
        }
        EnProceso = true;
        bool b = await GuardarEquipo(ListaEmpSelectItem.IdEmpresa, ListaEquipoSelectItem);
        EnProceso = false;
        if (!b) return;
        // The company is stored only here, after GuardarEquipo succeeds; GuardarEquipo itself
        // stores the equipment, deposit, shop and WMS setting.
        Preferences.Set("IdEmpresa", ListaEmpSelectItem.IdEmpresa);
        Preferences.Set("IngTarjeta", EncIngTarjeta);
        // Parameters are re-read after the preferences are written, so Psi reflects the new
        // company and equipment before login.
        Psi.LeerParametros();
        Application.Current.MainPage = new Login();
    }

    // Carga los parametros del equipo y lo guarda (con su deposito, tienda y ubicaciones WMS) como el de este dispositivo
    internal static async Task<bool> GuardarEquipo(int idEmp, Equipo equ)
    {
        // The shop id comes from the equipment's deposit in local data, or 0 if that deposit is
        // not found.
        int idTienda = Deposito.ConsDeposito("IdDeposito = " + equ.IdDeposito)?.FirstOrDefault()?.IdTienda ?? 0;
        bool b;
        // Any exception while loading parameters counts as failure, so no preference is changed.
        try { b = await Sistema.CargarParametros(Preferences.Get("UrlApiRest", ""), idEmp, idTienda, equ.IdEquipo); }
        catch { b = false; }
        if (!b)
        {
            await Pta.MensajeAsync("No se pudieron Cargar los Parametros");
            return false;
        }
        Preferences.Set("IdEquipo", equ.IdEquipo);
        Preferences.Set("IdDeposito", equ.IdDeposito);
        Preferences.Set("IdTienda", idTienda);
        // The WMS location setting comes from the deposit-company row, or 0 when there is none.
        Preferences.Set("UsaUbicWMS", DepEmpresa.ConsDepEmp("IdDeposito = " + equ.IdDeposito + " And IdEmpresa = " + idEmp)?.FirstOrDefault()?.UbicWms ?? 0);
        return true;
    }

    void Salir()
    {
        // Inside the Shell it returns to a new AppShell; under any other main page the app quits.
        if (Application.Current.MainPage is Shell)
            Application.Current.MainPage = new AppShell();
        else
            Application.Current.Quit();
    }

    public class ConfiguracionMensaje : ValueChangedMessage<string>
    {
        public ConfiguracionMensaje(string value) : base(value)
        {
        }
    }
}
