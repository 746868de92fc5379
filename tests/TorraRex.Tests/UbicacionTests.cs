/*
 * Drives the location-change and location-lookup screens through a console host, typing values
 * into named fields and checking the rendered text and alerts. Each test opens a screen through
 * En, fills fields with Leer and checks stock with Consultar. The asserted quantities depend on
 * the environment's seeded stock.
 */
using Maui.Host;
using Microsoft.Maui.Controls;

namespace TorraRex.Tests;

// Cambio de Ubicacion (por articulo y por LPN) y Consulta Ubicacion.
public class UbicacionTests
{
    /// <summary>
    /// Starts the host, configures and logs in before opening the menu, and returns the environment
    /// so the caller can dispose it.
    /// </summary>
    static (Entorno, ConsoleHost) En(string menu)
    {
        var e = new Entorno();
        var h = e.Iniciar();
        e.Configurar();
        e.Ingresar("admin", "1234");
        h.Do("menu " + menu);
        return (e, h);
    }

    /// <summary>
    /// Typing then pressing enter fires the field's completion handler, like a scan.
    /// </summary>
    static void Leer(ConsoleHost h, string campo, string valor)
    {
        h.Do($"type {campo} {valor}");
        h.Do($"enter {campo}");
    }

    /// <summary>
    /// Always navigates to the lookup menu first, so the previous screen is left behind.
    /// </summary>
    static string Consultar(ConsoleHost h, string que)
    {
        h.Do("menu Consulta Ubicacion");
        Leer(h, "IngArtUbicLPN", que);
        return h.Do("show");
    }

    [Fact]
    public void MoverArticuloYLpnSeVeEnConsultaUbicacion()
    {
        var (e, h) = En("Cambio de Ubicacion");
        using (e)
        {
            // The toolbar item and then the switch enable a typed quantity; the quantity entry
            // must start empty.
            h.Do("tap ToolbarItem");
            h.Do("toggle swDigitarCant");
            Assert.Equal("", h.Find<Entry>("IngLectura").Text);
            Leer(h, "IngUbicDe", "a-01-01");
            Leer(h, "IngUbicA", "b-01-01");
            Leer(h, "IngArticuloLPN", "art001");
            Leer(h, "IngLectura", "5");
            // In LPN mode the row takes its origin (A-02-01) and quantity (30) from the LPN
            // itself, not from IngUbicDe.
            h.Do("tap cmdPorLPN");
            Leer(h, "IngArticuloLPN", "LPN00000000101");
            var s = h.Do("show");
            Assert.Contains("[0] A-01-01 | B-01-01 | ART001 | Lpn | Lectura | 5", s);
            Assert.Contains("[1] A-02-01 | B-01-01 | Lpn | LPN00000000101 | Lectura | 30", s);

            // Saving empties the pending list.
            h.Do("tap cmdGrabar");
            Assert.Equal("Cambio de Ubicacion Grabado", h.Alerts.Last());
            Assert.Contains("CollectionView: 0 items", h.Do("show"));

            // The destination now lists the moved article and the LPN, and the origin keeps the
            // remaining 45.
            s = Consultar(h, "B-01-01");
            Assert.Contains("Articulos en la Ubicacion", s);
            Assert.Contains("ART001 | 5 | 1 | Deposito Central", s);
            Assert.Contains("ART002 | 10 | 1", s);
            Assert.Contains("[0] LPN00000000101", s);
            Assert.Contains("ART001 | 45 | 1", Consultar(h, "A-01-01"));
            Assert.DoesNotContain("ART002", Consultar(h, "A-02-01"));

            // Elegir una fila consulta ese articulo: sus ubicaciones
            h.Do("select CollectionView 0");
            s = h.Do("show");
            Assert.Contains("Ubicaciones del Articulo", s);
            Assert.Contains("Label IngOriginal: ART003", s);
            Assert.Contains("A-02-01 | 30 | 1", s);
        }
    }

    [Fact]
    public void LecturasQueNoCorresponden()
    {
        var (e, h) = En("Cambio de Ubicacion");
        using (e)
        {
            Leer(h, "IngUbicDe", "A-01-02");
            // An unknown location is rejected and the entry is cleared.
            Leer(h, "IngUbicA", "Z-99-99");
            Assert.Equal("", h.Find<Entry>("IngUbicA").Text);
            Leer(h, "IngUbicA", "A-01-02");
            Leer(h, "IngArticuloLPN", "ART002");
            // The equal-locations check fires only when the article is read.
            Assert.Equal("La Ubicacion Destino debe ser distinta a la de Origen", h.Alerts.Last());

            Leer(h, "IngUbicA", "B-01-01");
            Leer(h, "IngArticuloLPN", "ART001");
            Assert.Equal("La Ubicacion A-01-02 no tiene el Articulo ART001", h.Alerts.Last());

            h.Do("tap ToolbarItem");
            h.Do("toggle swDigitarCant");
            Leer(h, "IngArticuloLPN", "ART002");
            Leer(h, "IngLectura", "41");
            // 41 exceeds the 40 available at A-01-02, so it is rejected and 40 is accepted.
            Assert.StartsWith("Cantidad Supera el Disponible (40)", h.Alerts.Last());
            Leer(h, "IngLectura", "40");
            Assert.Contains("[0] A-01-02 | B-01-01 | ART002 | Lpn | Lectura | 40", h.Do("show"));

            h.Do("tap cmdPorLPN");
            // An unknown LPN raises an alert naming it and adds no row.
            Leer(h, "IngArticuloLPN", "LPN99");
            Assert.Contains("LPN99", h.Alerts.Last());
            Assert.Contains("CollectionView: 1 items", h.Do("show"));
            // Joined so the message can come from either the screen or the last alert.
            Assert.Contains("No existe o No hay Stock", Consultar(h, "XX-00") + h.Alerts.Last());
        }
    }

    [Fact]
    public void FilaBorradaNoSeEnvia()
    {
        var (e, h) = En("Cambio de Ubicacion");
        using (e)
        {
            Leer(h, "IngUbicDe", "A-02-01");
            Leer(h, "IngUbicA", "C-01-01");
            // With typed quantity off, each read adds 1, so two reads give 2.
            Leer(h, "IngArticuloLPN", "ART003");
            Leer(h, "IngArticuloLPN", "ART003");
            h.Do("tap cmdPorLPN");
            Leer(h, "IngArticuloLPN", "LPN00000000102");
            h.Do("tap ToolbarItem");
            // Deletes the LPN row and keeps the article row.
            h.Do("tap cmdEliminarLec");
            Assert.Contains("[0] A-02-01 | C-01-01 | ART003 | Lpn | Lectura | 2", h.Do("show"));
            Assert.Contains("CollectionView: 1 items", h.Do("show"));
            h.Do("tap cmdGrabar");

            // The deleted LPN row was not sent, so that LPN still shows at REC-01.
            Assert.Contains("LPN00000000102", Consultar(h, "REC-01"));
            Assert.Contains("ART003 | 2 | 1", Consultar(h, "C-01-01"));
        }
    }
}
