/*
 * Checks the stock query screen: rows per warehouse, the per-colour size view, and how the
 * settings switches change the figures. En logs in and opens Consulta de Stock; Consultar types an
 * article, presses enter and returns the shown screen text. The settings switches are also
 * expected to persist in Preferences.
 */
using Maui.Host;
using Microsoft.Maui.Storage;

namespace TorraRex.Tests;

// Consulta de Stock: por deposito, por talle de cada color, y el seteo que cambia lo que se pide.
public class StockTests
{
    static (Entorno, ConsoleHost) En()
    {
        var e = new Entorno();
        var h = e.Iniciar();
        e.Configurar();
        e.Ingresar("admin", "1234");
        h.Do("menu Consulta de Stock");
        return (e, h);
    }

    static string Consultar(ConsoleHost h, string articulo)
    {
        h.Do($"type IngArticulo {articulo}");
        h.Do("enter IngArticulo");
        return h.Do("show");
    }

    [Fact]
    public void StockPorDepositoYPorTalle()
    {
        var (e, h) = En();
        using (e)
        {
            // The article is typed in lower case and shown upper-cased.
            var s = Consultar(h, "cam100");
            Assert.Contains("Label: CAM100", s);
            Assert.Contains("Label RegActDes: Camisa Oxford", s);
            Assert.Contains("Label RegActPre: 5200.00", s);
            Assert.Contains("Image RegActImg", s);
            Assert.Contains("[0] 1 | Deposito Central | 33", s);
            Assert.Contains("[1] 2 | Tienda Centro | 10", s);

            // cmdStock replaces the warehouse list with colours and their sizes; cmdMas changes
            // the size list, and cmdArticulo goes back to the warehouse view.
            h.Do("tap cmdStock");
            s = h.Do("show");
            Assert.DoesNotContain("Stock por Deposito", s);
            Assert.Contains("[0] Blanco", s);
            Assert.Contains("[1] Negro", s);
            Assert.Contains("[0] 38 | 15", s);
            Assert.Contains("[2] 42 | 4", s);
            h.Do("tap cmdMas");
            s = h.Do("show");
            Assert.Contains("[1] 40 | 5", s);
            Assert.Contains("ListView ListVTalles: 2 items", s);
            h.Do("tap cmdArticulo");
            Assert.Contains("Stock por Deposito", h.Do("show"));
        }
    }

    [Fact]
    public void SeteoCambiaLoQueSePide()
    {
        var (e, h) = En();
        using (e)
        {
            var s = Consultar(h, "ART001");
            Assert.Contains("[0] 1 | Deposito Central | 70", s);
            Assert.Contains("[1] 2 | Tienda Centro | 40", s);
            // The size-view button is not offered for this article.
            Assert.DoesNotContain("cmdStock", s);

            h.Do("tap ToolbarItem");
            // With reserved on and pending off, the totals change from 70 and 40 to 75 and 38.
            h.Do("toggle swReservado");
            h.Do("toggle swPendiente");
            s = Consultar(h, "ART001");
            Assert.Contains("[0] 1 | Deposito Central | 75", s);
            Assert.Contains("[1] 2 | Tienda Centro | 38", s);

            // The local-only switch drops the second warehouse and leaves the first at 75.
            h.Do("toggle swStkLocal");
            s = Consultar(h, "ART001");
            Assert.Contains("[0] 1 | Deposito Central | 75", s);
            Assert.DoesNotContain("Tienda Centro", s);
            Assert.True(Preferences.Get("StkReservado", false) && Preferences.Get("StkLocal", false) && !Preferences.Get("StkSeniado", true));
        }
    }

    [Fact]
    public void ArticuloDesconocido()
    {
        var (e, h) = En();
        using (e)
        {
            Consultar(h, "700300");
            // An article with no stock raises exactly one alert.
            Assert.Single(h.Alerts, "El Articulo 700300 no tiene stock en los depositos consultados");
            Consultar(h, "ART001");
            // After a valid query, an unknown article is named in the alert, and the previous
            // article's description and rows are cleared.
            var s = Consultar(h, "XYZ99");
            Assert.Contains("XYZ99", h.Alerts.Last());
            Assert.DoesNotContain("Yerba", s);
            Assert.Contains("ListView ListVStock: 0 items", s);
        }
    }
}
