/*
 * Exercises the receipt-reading screen and its comparison list through the console host. Abrir
 * logs in, opens Ingresos and selects the task at a list index. Ubicar sets the location, which
 * the tests do before reading articles. Leer types an article and also enters a quantity in
 * IngLectura unless cant is 0, which is how the task that is read one unit at a time is used.
 * Results are checked through control texts found by name and through the alert list.
 */
using Maui.Host;

namespace TorraRex.Tests;

// Lectura de ingresos (IngresosDet) y su comparacion (ListadeDatos "A").
// Seed: OCC 101 = ART001 x10, ART002 x5, de a uno; OCC 102 = ART003 x12, ART004 x6, CAM1003801 x4, cantidad digitada; sin pasarse de la cantidad.
public class IngresosTests
{
    static (Entorno, ConsoleHost) Abrir(int tarea)
    {
        var e = new Entorno();
        var h = e.Iniciar();
        e.Configurar();
        e.Ingresar("admin", "1234");
        h.Do("menu Ingresos");
        h.Do($"select Coleccion {tarea}");
        return (e, h);
    }

    /// <summary>
    /// Text can be null on an untouched label, so some callers coalesce it to an empty string.
    /// </summary>
    static string Texto(ConsoleHost h, string nombre) => h.Find<Label>(nombre).Text;

    static void Leer(ConsoleHost h, string art, int cant = 0)
    {
        h.Do($"type IngArticulo {art}");
        h.Do("enter IngArticulo");
        if (cant == 0) return;
        h.Do($"type IngLectura {cant}");
        h.Do("enter IngLectura");
    }

    static void Ubicar(ConsoleHost h, string ubic)
    {
        h.Do($"type IngUbicacion {ubic}");
        h.Do("enter IngUbicacion");
    }

    [Fact]
    public void IngresoLeidoCompletoYCerrado()
    {
        // Index 1 is the second task, the one read with typed quantities.
        var (e, h) = Abrir(1);
        using (e)
        {
            Ubicar(h, "REC-01");
            Assert.True(h.Find<Entry>("IngArticulo").IsFocused);
            Leer(h, "ART003", 12);
            Assert.Equal(("ART003", "Aceite Girasol 900ml", "12"), (Texto(h, "RegIdArt"), Texto(h, "RegDesc"), Texto(h, "RegLectura")));
            Leer(h, "ART004", 4);
            // Reads of 4 and 2 add up to the full 6 for ART004.
            Leer(h, "ART004", 2);
            Assert.Equal("6", Texto(h, "RegLectura"));
            Leer(h, "CAM1003801", 4);

            // Every line is now complete, so one more unit exceeds the task and the pending
            // quantity is reported as 0.
            Leer(h, "ART004", 1);
            Assert.Contains("La lectura supera la cantidad de la Tarea (pendiente 0)", h.Alerts);

            // The queued "s" answers the confirmation prompt raised by closing the task.
            h.Answers.Enqueue("s");
            h.Do("tap ToolbarItem");
            h.Do("tap cmdCerrarTarea");
            Assert.Contains("Confirma Cerrar la Tarea ?", h.Alerts);
            var s = h.Do("show");
            Assert.Contains("Seleccione una Tarea", s);
            // After closing, the list drops from five tasks to four and the closed task is gone.
            Assert.Contains("Coleccion: 4 items", s);
            Assert.DoesNotContain("OCC 102", s);
        }
    }

    [Fact]
    public void ArticuloFueraDeLaTareaYUbicacionInvalida()
    {
        var (e, h) = Abrir(0);
        using (e)
        {
            Leer(h, "ART001");
            // Reading before any location is set only asks for the location.
            Assert.Contains("Ingrese la Ubicacion", h.Alerts);
            Ubicar(h, "Z-99-99");
            Assert.Contains("Ubicacion Z-99-99 inhabilitada", h.Alerts);
            Ubicar(h, "REC-01");

            Leer(h, "ART003");
            Assert.Contains("El Articulo ART003 no pertenece a la Tarea", h.Alerts);
            Assert.Equal("", Texto(h, "RegIdArt") ?? "");
            // An unknown article must add exactly one alert and leave the read fields and the
            // article entry empty.
            int n = h.Alerts.Count;
            Leer(h, "NOEXISTE");
            Assert.Equal(n + 1, h.Alerts.Count);
            Assert.Equal("", Texto(h, "RegLectura") ?? "");
            Assert.Equal("", h.Find<Entry>("IngArticulo").Text);
        }
    }

    [Fact]
    public void LpnNuevaLeidaCerradaYReabierta()
    {
        var (e, h) = Abrir(0);
        using (e)
        {
            Ubicar(h, "REC-01");
            // The same button opens and closes an LPN, its text switching between Nueva LPN and
            // Cerrar LPN, and the location entry is locked while an LPN is open.
            h.Do("tap cmdNuevaCerrarLPN");
            string lpn = Texto(h, "LblLPN");
            Assert.StartsWith("LPN", lpn);
            Assert.Equal("Cerrar LPN", h.Find<Button>("cmdNuevaCerrarLPN").Text);
            Assert.False(h.Find<Entry>("IngUbicacion").IsEnabled);
            Leer(h, "ART002");
            Leer(h, "ART002");

            h.Do("tap cmdNuevaCerrarLPN");
            Assert.Equal("", Texto(h, "LblLPN"));
            Assert.Equal("Nueva LPN", h.Find<Button>("cmdNuevaCerrarLPN").Text);

            // The LPN code is answered in lower case, and reopening still finds it and restores
            // the location it was opened on.
            h.Answers.Enqueue(lpn.ToLower());
            h.Do("tap ToolbarItem");
            h.Do("tap cmdAbrirLPN");
            Assert.Equal((lpn, "REC-01"), (Texto(h, "LblLPN"), h.Find<Entry>("IngUbicacion").Text));
            Leer(h, "ART002");
            // Two earlier reads plus this one give 3, so the reopened LPN keeps its previous
            // reads.
            Assert.Equal("3", Texto(h, "RegLectura"));

            h.Do("tap ToolbarItem");
            h.Do("tap cmdVerLPN");
            var s = h.Do("show");
            Assert.Contains("[0] Articulo | Lectura", s);
            Assert.Contains("[1] ART002 | 3", s);
            h.Do("back");
            Assert.Equal(lpn, Texto(h, "LblLPN"));   // sigue abierta al volver del listado

            h.Do("tap cmdNuevaCerrarLPN");
            Assert.Equal("", Texto(h, "LblLPN"));
        }
    }

    [Fact]
    public void ComparacionDeLaTarea()
    {
        var (e, h) = Abrir(0);
        using (e)
        {
            Ubicar(h, "REC-01");
            for (int i = 1; i <= 3; i++)
            {
                Leer(h, "ART001");
                // In this task each read without a quantity adds one unit, so the count follows
                // the loop index 1, 2, 3.
                Assert.Equal(i.ToString(), Texto(h, "RegLectura"));
            }
            // After tapping Mas, the next read takes one unit away: 3 becomes 2.
            h.Do("tap Mas");
            Leer(h, "ART001");
            Assert.Equal("2", Texto(h, "RegLectura"));

            h.Do("tap ToolbarItem");
            h.Do("tap cmdComparar");
            var s = h.Do("show");
            Assert.Contains("Detalle de Articulos", s);
            Assert.Contains("[0] Articulo | Cantidad | Lectura | Diferencia", s);
            // The difference is the ordered quantity minus the reads: 10 - 2 = 8, and 5 - 0 = 5
            // for the unread article.
            Assert.Contains("[1] ART001 | 10 | 2 | 8", s);
            Assert.Contains("[2] ART002 | 5 | 0 | 5", s);

            h.Do("back");
            Assert.Contains("Label Tarea: OCC 101 - Textiles Sur", h.Do("show"));
        }
    }
}
