/*
 * Lets the user switch the device to another equipment of the current company. The constructor
 * fills the list from local data and preselects the configured equipment. Configurar then saves
 * the choice through ConfiguracionModelo.GuardarEquipo and reloads the parameters.
 */
using CommunityToolkit.Mvvm.Input;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;

namespace TorraRex.VistasModelos;

public class CambioDeEquipoModelo : MvvmHelpers.BaseViewModel
{
    bool proc;
    /// <summary>
    /// Setting EnProceso also sets HabConf to its opposite, so the configure button is off while a
    /// save runs.
    /// </summary>
    public bool EnProceso { get => proc; set { SetProperty(ref proc, value); HabConf = !value; } }

    bool hconf;
    public bool HabConf { get => hconf; set => SetProperty(ref hconf, value); }

    string lemp;
    public string LblEmpresa { get => lemp; set => SetProperty(ref lemp, value); }

    string lequ;
    public string LblEquipo { get => lequ; set => SetProperty(ref lequ, value); }

    List<Equipo> lequs;
    public List<Equipo> ListaEquipo { get => lequs; set => SetProperty(ref lequs, value); }

    Equipo sequ;
    public Equipo ListaEquipoSelectItem { get => sequ; set => SetProperty(ref sequ, value); }

    public IAsyncRelayCommand Configurar_Click => new AsyncRelayCommand(Configurar);
    public ICommand Salir_Click => new Command(() => Application.Current.MainPage = new AppShell());

    public CambioDeEquipoModelo()
    {
        LblEmpresa = "Empresa: " + Empresa.ConsEmpresa("IdEmpresa = " + Psi.IdEmpresa)?.FirstOrDefault()?.Descripcion;
        ListaEquipo = Equipo.ConsEquipo("IdEmpresa = " + Psi.IdEmpresa, "IdEquipo") ?? new List<Equipo>();
        int pos = Equipo.PosEquipo(ListaEquipo, Psi.IdEquipo);
        // PosEquipo's result is used as an index only when it is non-negative; otherwise nothing
        // is selected and LblEquipo shows just "Equipo: ".
        ListaEquipoSelectItem = pos >= 0 ? ListaEquipo[pos] : null;
        LblEquipo = "Equipo: " + ListaEquipoSelectItem?.Descripcion;
        HabConf = ListaEquipo.Count > 0;
    }

    async Task Configurar()
    {
        var equ = ListaEquipoSelectItem;
        if (equ == null)
        {
            await Pta.MensajeAsync("Seleccione un Equipo");
            return;
        }
        EnProceso = true;
        bool b = await ConfiguracionModelo.GuardarEquipo(Psi.IdEmpresa, equ);
        EnProceso = false;
        // On failure GuardarEquipo has already shown its own message, so this returns silently.
        if (!b) return;
        // Permissions are saved before LeerParametros and put back afterwards, so reloading the
        // parameters for the new equipment keeps the current user's permissions.
        var permisos = Psi.Permisos;
        Psi.LeerParametros();
        Psi.Permisos = permisos;
        LblEquipo = "Equipo: " + equ.Descripcion;
        await Pta.MensajeAsync("Equipo Cambiado a " + equ.Descripcion);
    }
}
