/*
 * Tests the serial-number module for the company at index 3. Through the host, opening the module
 * ends with the app quitting and a licence alert, even after a licence file and a future check
 * date are preset. The reading itself is driven by creating NroSerieIngresoModelo directly and
 * running its commands in the order the screen would: document, third-party toggle, customer,
 * description, accept, then article.
 */
using Maui.Host;
using Microsoft.Maui.Storage;
using TorraRex.VistasModelos;

namespace TorraRex.Tests;

// Números de Serie (cliente 1000, empresa RENVENIX): la licencia se rechaza y la app se cierra al abrir el módulo;
// detrás de ella, la lectura se prueba con los comandos del propio view-model.
public class NroSerieTests
{
    static (Entorno, ConsoleHost) En()
    {
        var e = new Entorno();
        var h = e.Iniciar();
        e.Configurar(empresa: 3);
        e.Ingresar("admin", "1234");
        return (e, h);
    }

    [Fact]
    public void LicenciaRechazadaCierraLaApp()
    {
        var (e, h) = En();
        using (e)
        {
            Assert.Contains("Numeros de Serie", h.Do("show"));
            h.Do("menu Numeros de Serie");
            Assert.True(h.Quitted);
            Assert.StartsWith("Licencia rechazada: el cliente 1000 ", Assert.Single(h.Alerts));

            // Ni un archivo de licencia ni una fecha de verificacion futura la dejan pasar
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "Renvenix.lic"), "x");
            // Both values are written before a new host starts, and the app still quits, this time
            // with the web-service connection alert among the messages.
            Preferences.Set("FechaLicencia", DateTime.Now.AddYears(1));
            h = e.Iniciar();
            e.Ingresar("admin", "1234");
            h.Do("menu Numeros de Serie");
            Assert.True(h.Quitted);
            Assert.Contains("No se puede conectar al Webservice", h.Alerts);
        }
    }

    /// <summary>
    /// Each step sets a property and then runs the command that consumes it, so the order matters;
    /// the returned model is left waiting for serials of article 800100.
    /// </summary>
    static async Task<NroSerieIngresoModelo> Cabezal(string doc)
    {
        var vm = new NroSerieIngresoModelo("Inyeccion");
        vm.Documento = doc;
        await vm.DocumentoEnter.ExecuteAsync(null);
        vm.EncDeTerceros = true;
        vm.DeTercerosToggledCmd.Execute(null);
        vm.Cliente = "1001";
        await vm.ClienteEnter.ExecuteAsync(null);
        vm.Descripcion = "Routers";
        await vm.Aceptar_Click.ExecuteAsync(null);
        vm.Articulo = "800100";
        await vm.ArticuloEnter.ExecuteAsync(null);
        return vm;
    }

    [Fact]
    public async Task CabezalYDosSeriesLeidas()
    {
        var (e, h) = En();
        using (e)
        {
            var vm = await Cabezal("501");
            Assert.Equal((false, true, "Router WiFi AX3000"), (vm.VerCabezal, vm.VerDetalle, vm.LblDescArt));
            // The serial is typed in lower case and expected back in upper case.
            vm.NroSerie = "snr0001";
            await vm.NroSerieEnter.ExecuteAsync(null);
            // The second serial arrives through the search-result method, and the list keeps the
            // newest serial first.
            await vm.SearchResultFoundAsync("SNR0002");
            Assert.Equal((2, 2), (vm.TotDocLect, vm.TotArtLect));
            Assert.Equal(["SNR0002", "SNR0001"], vm.ListaGrabar.Select(d => d.NroSerie));
            Assert.Empty(h.Alerts);

            // El cabezal quedo grabado: el mismo documento vuelve como Modificacion con sus series
            vm = new NroSerieIngresoModelo("Inyeccion") { Documento = "501" };
            // Entering the same document again loads the saved header in modification mode, and
            // accepting it restores the two read serials.
            await vm.DocumentoEnter.ExecuteAsync(null);
            Assert.Equal(("Modificacion", "Routers"), (vm.LblAltaModif, vm.Descripcion));
            await vm.Aceptar_Click.ExecuteAsync(null);
            Assert.Equal(2, vm.TotDocLect);
        }
    }

    [Fact]
    public async Task SerieRepetidaRechazada()
    {
        var (e, h) = En();
        using (e)
        {
            var vm = await Cabezal("502");
            vm.NroSerie = "SNR0003";
            await vm.NroSerieEnter.ExecuteAsync(null);
            vm.NroSerie = "SNR0003";
            await vm.NroSerieEnter.ExecuteAsync(null);
            // The repeated serial raises a single alert and leaves every counter at 1.
            Assert.Equal(["Nro. de Serie SNR0003 ya fue leido (cabezal 1)"], h.Alerts);
            Assert.Equal((1, 1, 1), (vm.TotDocLect, vm.TotArtLect, vm.ListaGrabar.Count));
        }
    }
}
