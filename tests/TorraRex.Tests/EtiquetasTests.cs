/*
 * Drives the label-printing and stock-control screens end to end through the console host. En sets
 * BLUETOOTH_PAIRED before building a configured, logged-in environment for the given company, so
 * the app sees that pairing list when it starts. In the printing tests, a loopback TcpListener
 * receives whatever the app sends to the selected printer. Each test that pairs a printer clears
 * the variable again at the end.
 */
using System.Net;
using System.Net.Sockets;
using Maui.Host;

namespace TorraRex.Tests;

// Impresión de Etiquetas (impresora Bluetooth = un puerto de 127.0.0.1) y el Control de Stock de Torrinix (cliente 913).
public class EtiquetasTests
{
    // Empresa 0 (TORRAREX DEMO) o 2 (TORRINIX, deposito con UbicWms 2); emparejadas: BLUETOOTH_PAIRED.
    static (Entorno, ConsoleHost) En(string menu, int empresa = 0, string emparejadas = "")
    {
        // This must happen before the app starts; an empty string means no paired devices.
        Environment.SetEnvironmentVariable("BLUETOOTH_PAIRED", emparejadas);
        var e = new Entorno();
        var h = e.Iniciar();
        e.Configurar(empresa);
        e.Ingresar("admin", "1234");
        h.Do("menu " + menu);
        return (e, h);
    }

    /// <summary>
    /// The article is confirmed with enter but the quantity is only typed, so each test decides
    /// whether to press enter on it.
    /// </summary>
    static void Articulo(ConsoleHost h, string art, string cant)
    {
        h.Do($"type IngArticulo {art}");
        h.Do("enter IngArticulo");
        h.Do($"type IngCantidad {cant}");
    }

    [Fact]
    public void EtiquetaDeDosCopiasLlegaALaImpresora()
    {
        var impresora = new TcpListener(IPAddress.Loopback, 0);
        impresora.Start();
        // ReadToEnd returns only when the app closes the connection, so recibido holds the whole
        // print job.
        var recibido = Task.Run(() => new StreamReader(impresora.AcceptTcpClient().GetStream()).ReadToEnd());
        // The third pipe-separated field of the paired entry carries the listener's port, which is
        // how the print job reaches it.
        var (e, h) = En("Impresion de Etiquetas", emparejadas: $"Zebra ZQ520|00:11:22:33:44:55|{((IPEndPoint)impresora.LocalEndpoint).Port}");
        using (e)
        {
            Assert.Contains("Picker comboBT: 1 - Zebra ZQ520", h.Do("show"));
            Articulo(h, "art004", "2");
            h.Do("enter IngCantidad");
            h.Do("tap btnImprimirCPCL");
            Assert.True(recibido.Wait(10000));
            var etiqueta = recibido.Result;
            // Splitting on a marker yields one more piece than there are occurrences, so Length -
            // 1 counts them: two copies mean two PRINT commands and the description line twice.
            Assert.Equal(2, etiqueta.Split("PRINT").Length - 1);
            Assert.Equal(2, etiqueta.Split("TEXT 4 0 20 20 Detergente 750ml\n").Length - 1);
            Assert.Contains("BARCODE 128 1 1 50 20 70 ART004\n", etiqueta);
            Assert.Empty(h.Alerts);
        }
        impresora.Stop();
        Environment.SetEnvironmentVariable("BLUETOOTH_PAIRED", null);
    }

    [Fact]
    public void SinImpresoraEmparejadaNoImprime()
    {
        var (e, h) = En("Impresion de Etiquetas");
        using (e)
        {
            // With an empty pairing list, opening the screen raises exactly one alert.
            Assert.Equal(["No hay dispositivos Bluetooth emparejados"], h.Alerts);
            Articulo(h, "art004", "1");
            h.Do("tap btnImprimirCPCL");
            Assert.Equal("Debe seleccionar Impresora", h.Alerts[^1]);
        }
    }

    [Fact]
    public void CantidadNoValida()
    {
        var (e, h) = En("Impresion de Etiquetas", emparejadas: "Zebra|00:11|9");
        using (e)
        {
            Articulo(h, "art004", "abc");
            h.Do("enter IngCantidad");
            Assert.Equal("Cantidad No Valida", h.Alerts[^1]);
            // After the invalid quantity, the field is expected to hold 1 again and have focus.
            Assert.Contains("Entry IngCantidad: 1 [focus]", h.Do("show"));
            // 10000 is typed without pressing enter, and the print tap still rejects it with the
            // article-and-quantity message.
            h.Do("type IngCantidad 10000");
            h.Do("tap btnImprimirCPCL");
            Assert.Equal("Debe Ingresar Articulo y Cantidad", h.Alerts[^1]);
        }
        Environment.SetEnvironmentVariable("BLUETOOTH_PAIRED", null);
    }

    static string Consultar(ConsoleHost h, string art)
    {
        h.Do($"type IngArticulo {art}");
        h.Do("enter IngArticulo");
        return h.Do("show");
    }

    [Fact]
    public void TorrinixAjustaElStock()
    {
        var (e, h) = En("Control de Stock", empresa: 2);
        using (e)
        {
            // The location is typed in lower case, and the screen is expected to show it
            // upper-cased as T-03.
            h.Do("type IngUbicacion t-03");
            h.Do("enter IngUbicacion");
            var s = Consultar(h, "700300");
            Assert.Contains("Label: Arandela 6mm x100", s);
            Assert.Contains("Label lblIdUbic: T-03", s);
            // The label "Stock actual:" is followed directly by a label holding the value, here 0.
            Assert.Contains("Label: Stock actual:\nLabel: 0\n", s);
            h.Do("type IngStkActual 7");
            h.Do("enter IngStkActual");
            Assert.Equal("Ajuste grabado: Articulo 700300 stock 0 -> 7", h.Alerts[^1]);
            // Once the adjustment is saved, the stock block is hidden until the article is queried
            // again, and that query shows 7.
            Assert.DoesNotContain("Stock actual:", h.Do("show"));
            Assert.Contains("Label: Stock actual:\nLabel: 7\n", Consultar(h, "700300"));
        }
    }

    [Fact]
    public void TorrinixArticuloDesconocido()
    {
        var (e, h) = En("Control de Stock", empresa: 2);
        using (e)
        {
            h.Do("type IngUbicacion T-01");
            h.Do("enter IngUbicacion");
            var s = Consultar(h, "999999");
            // An unknown article raises exactly one alert and leaves the article entry empty with
            // its placeholder and focus.
            Assert.Equal(["Articulo 999999 no existe"], h.Alerts);
            Assert.Contains("Entry IngArticulo: [Articulo] [focus]", s);
            Assert.DoesNotContain("Stock actual:", s);
            h.Do("type IngStkActual 5");
            h.Do("enter IngStkActual");
            Assert.Equal("Debe Ingresar el Articulo", h.Alerts[^1]);
        }
    }
}
