/*
 * Checks first-time device setup, its errors and changing the device from the menu. Results are
 * read back from Preferences, the synced local tables and the static Psi state. An empty device
 * opens on Configuracion. Once configured, both the same host and a newly started one open on
 * Login.
 */
using Maui.Host;
using TorraRex.Modelos;
using Microsoft.Maui.Storage;
using TorraRex.Servicios;

namespace TorraRex.Tests;

// Configuración del dispositivo, el arranque de la app y el cambio de equipo.
public class ConfiguracionTests
{
    [Fact]
    public void DispositivoVacioSeConfiguraYLuegoArrancaEnLogin()
    {
        using var e = new Entorno();
        var h = e.Iniciar();
        Assert.StartsWith("== Configuracion ==", h.Do("show"));

        e.Configurar(empresa: 0, equipo: 0);
        Assert.StartsWith("== Login ==", h.Do("show"));
        // With the first company and device picked, every stored id and the WMS-location flag are
        // 1.
        Assert.Equal(e.Url, Preferences.Get("UrlApiRest", ""));
        Assert.Equal((1, 1, 1, 1, 1), (Preferences.Get("IdEmpresa", 0), Preferences.Get("IdEquipo", 0), Preferences.Get("IdDeposito", 0),
            Preferences.Get("IdTienda", 0), Preferences.Get("UsaUbicWMS", 0)));
        // The sync fills the local company, deposit, device and parameter tables.
        Assert.Equal(4, Empresa.ConsEmpresa().Count);
        Assert.Equal(5, Deposito.ConsDeposito().Count);
        Assert.Contains(Equipo.ConsEquipo(), q => q.Descripcion == "Colector 01");
        Assert.Equal("100", Parametro.ConsParam("IdParametro = 267").Single().Valor);
        Assert.Equal(100, Psi.NroCliente);

        // The stored settings let a new start skip configuration.
        var h2 = e.Iniciar();
        Assert.StartsWith("== Login ==", h2.Do("show"));
    }

    [Fact]
    public void ErroresDeLaConfiguracion()
    {
        using var e = new Entorno();
        var h = e.Iniciar();
        h.Do("tap cmdSincronizar");
        Assert.Equal("Ingrese la URL del Servicio Web", h.Alerts.Last());

        // The address is unreachable, so the sync fails and IdEmpresa stays 0.
        h.Do("type UrlApiRest http://127.0.0.1:9");
        h.Do("tap cmdSincronizar");
        Assert.Contains("No se pudo Sincronizar con el Servicio Web", h.Alerts.Last());
        Assert.Equal(0, Preferences.Get("IdEmpresa", 0));

        h.Do($"type UrlApiRest {e.Url}");
        h.Do("tap cmdSincronizar");
        // Configurar needs a company and then a device. Until both are picked the page stays on
        // Configuracion and nothing is saved.
        h.Do("tap cmdConfigurar");
        Assert.Equal("Seleccione una Empresa", h.Alerts.Last());
        h.Do("pick dtpEmpresa 1");
        h.Do("tap cmdConfigurar");
        Assert.Equal("Seleccione un Equipo", h.Alerts.Last());
        Assert.StartsWith("== Configuracion ==", h.Do("show"));
        Assert.Equal(0, Preferences.Get("IdEmpresa", 0));
    }

    [Fact]
    public void CambioDeEquipoDesdeElMenu()
    {
        using var e = new Entorno();
        var h = e.Iniciar();
        e.Configurar();
        e.Ingresar("admin", "1234");
        h.Do("menu Cambio de Equipo");
        // Picker index 2 is "Colector Tienda": device 3, deposit 2, no store, no WMS locations and
        // no LPNs. Its permissions include 644.
        h.Do("pick dtpEquipo 2");
        h.Do("tap cmdConfigurar");
        Assert.Equal("Equipo Cambiado a Colector Tienda", h.Alerts.Last());
        Assert.Equal((3, 2, 2, 0), (Preferences.Get("IdEquipo", 0), Preferences.Get("IdDeposito", 0), Preferences.Get("IdTienda", 0), Psi.UsaUbicWMS));
        Assert.False(Psi.ManejaLPN);
        Assert.Contains("644", Psi.Permisos);
        Assert.Contains("Equipo: Colector Tienda", h.Do("show"));
    }
}
