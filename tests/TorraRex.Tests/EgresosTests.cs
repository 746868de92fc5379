/*
 * Exercises guided picking (Egresos) and verification against the seeded tasks. Abrir logs in and
 * selects a task by its list index. Leer reads the location only while its entry is enabled, then
 * the article. Texto reads a label or an entry by name. The seeded quantities in the header
 * comment give the expected counts, for example ART004 pending 4.
 */
using Maui.Host;

namespace TorraRex.Tests;

// Preparación guiada (Egresos) y verificación (ListadeDatos "V").
// Seed: ENT 201 = A-01-01 ART001 x3, A-01-02 ART002 x2, B-01-01 ART004 x4; VER 301 = ART001 3/3, ART002 2/1, ART004 4/0.
public class EgresosTests
{
    /// <summary>
    /// tarea is the list index; 0 opens ENT 201, the first task listed.
    /// </summary>
    static (Entorno, ConsoleHost) Abrir(string menu, int tarea = 0)
    {
        var e = new Entorno();
        var h = e.Iniciar();
        e.Configurar();
        e.Ingresar("admin", "1234");
        h.Do("menu " + menu);
        h.Do($"select Coleccion {tarea}");
        return (e, h);
    }

    /// <summary>
    /// Falls back to an Entry when no Label has the name, and returns null when neither exists.
    /// </summary>
    static string Texto(ConsoleHost h, string nombre) => h.Find<Label>(nombre)?.Text ?? h.Find<Entry>(nombre)?.Text;

    static void Leer(ConsoleHost h, string ubic, string art)
    {
        // Once the current location has been read its entry is disabled, so it is typed only when
        // enabled. This lets callers pass the same location, or an empty one, on every read.
        if (h.Find<Entry>("IngUbicacion").IsEnabled) { h.Do($"type IngUbicacion {ubic}"); h.Do("enter IngUbicacion"); }
        h.Do($"type IngArticulo {art}");
        h.Do("enter IngArticulo");
    }

    [Fact]
    public void EgresoLeidoLineaPorLineaYCerrado()
    {
        var (e, h) = Abrir("Egresos");
        using (e)
        {
            var s = h.Do("show");
            Assert.Contains("Entry IngUbicacion: A-01-01", s);
            Assert.Contains("Label RegIdArt: ART001", s);
            Assert.Contains("Label RegLeidos: 3", s);

            var recorrido = new List<string>();
            // Each pass reads one unit of the line shown, until RegIdArt reads "Tarea Completada".
            while (Texto(h, "RegIdArt") is string art && art != "Tarea Completada")
            {
                string ubic = Texto(h, "IngUbicacion");
                // Each location/article pair is kept once, in the order of visit.
                if (recorrido.LastOrDefault() != ubic + " " + art) recorrido.Add(ubic + " " + art);
                // On ART004, 4 pending, after 3 reads, one unit is left. The last-read fields show
                // ART004 and 3, and "s" is queued for the close prompt that the final read raises.
                if (recorrido.Count == 3 && Texto(h, "RegLeidos") == "1")
                {
                    Assert.Equal(("ART004", "3"), (Texto(h, "RegUltLeido"), Texto(h, "RegLectUltLeido")));
                    h.Answers.Enqueue("s");
                }
                Leer(h, ubic, art);
                Assert.True(recorrido.Count <= 3);
            }
            Assert.Equal(new[] { "A-01-01 ART001", "A-01-02 ART002", "B-01-01 ART004" }, recorrido);
            Assert.Equal("Tarea Completada, Cierra la Tarea ?", h.Alerts.Last());

            // Vuelve a la lista de Egresos, ya sin la tarea 201
            s = h.Do("show");
            Assert.Contains("Seleccione una Tarea", s);
            Assert.DoesNotContain("ENT 201", s);
            Assert.Contains("ENT 202", s);

            // Por zona: la zona A de ENT 202 terminada no cierra la tarea, que aun tiene C-01-01 ART006
            h.Answers.Enqueue("a");
            h.Do("tap Barra");
            h.Do("select Coleccion 0");
            Leer(h, "A-02-01", "ART003");
            // The location is already locked, so an empty value is passed.
            Leer(h, "", "ART003");
            Assert.Equal(new[] { "Zona Completada, quedan articulos pendientes en la Tarea", "Libera la Tarea ?" }, h.Alerts.TakeLast(2));
            h.Do("back");
            h.Do("tap Barra");
            h.Do("select Coleccion 0");
            Assert.Equal(("C-01-01", "ART006"), (Texto(h, "IngUbicacion"), Texto(h, "RegIdArt")));
        }
    }

    [Fact]
    public void UbicacionYArticuloErroneosRechazados()
    {
        var (e, h) = Abrir("Egresos");
        using (e)
        {
            h.Do("type IngArticulo ART001");
            h.Do("enter IngArticulo");
            // An article read before its location is refused.
            Assert.Equal("Debe leer la Ubicacion A-01-01", h.Alerts.Last());

            h.Do("type IngUbicacion A-01-02");
            h.Do("enter IngUbicacion");
            Assert.Equal("Ubicacion Incorrecta, debe leer A-01-01", h.Alerts.Last());
            // A wrong location keeps the entry enabled for another try.
            Assert.True(h.Find<Entry>("IngUbicacion").IsEnabled);

            h.Do("type IngUbicacion a-01-01");
            h.Do("enter IngUbicacion");
            // The correct location, even lower-case, locks the entry and moves focus to the
            // article.
            Assert.False(h.Find<Entry>("IngUbicacion").IsEnabled);
            Assert.True(h.Find<Entry>("IngArticulo").IsFocused);
            h.Do("type IngArticulo ART002");
            h.Do("enter IngArticulo");
            Assert.Equal("Articulo Incorrecto, debe leer ART001", h.Alerts.Last());
            // A wrong article counts nothing: read 0, pending still 3.
            Assert.Equal(("0", "3"), (Texto(h, "RegLectura"), Texto(h, "RegLeidos")));

            // El servicio también rechaza: más que lo pendiente, y un artículo que no se retira de esa ubicación
            h.Do("tap Mas");
            h.Do("type IngArticulo ART001");
            h.Do("enter IngArticulo");
            // In subtract mode a read of 0 cannot go below zero.
            Assert.Equal("La lectura no puede quedar negativa", h.Alerts.Last());
            h.Do("tap Menos");
            // Three reads finish ART001 x3, and the line moves on to A-01-02.
            for (int i = 0; i < 3; i++) Leer(h, "", "ART001");
            Assert.Equal("A-01-02", Texto(h, "IngUbicacion"));

            // Con cantidad digitada (OEM 211), el Enter de la cantidad tampoco graba sin la ubicacion leida
            h.Do("back");
            // Index 2 is OEM 211, whose quantity is typed.
            h.Do("select Coleccion 2");
            h.Do("type IngArticulo ART005");
            h.Do("type IngLectura 1");
            h.Do("enter IngLectura");
            Assert.Equal(("Debe leer la Ubicacion B-01-02", "0"), (h.Alerts.Last(), Texto(h, "RegLectura")));
        }
    }

    [Fact]
    public void SiguienteAnteriorEIgualMuevenEntreLineas()
    {
        var (e, h) = Abrir("Egresos");
        using (e)
        {
            // BtnSiguiente walks the lines and wraps from the last to the first. BtnAnterior wraps
            // back from the first to the last.
            h.Do("tap BtnSiguiente");
            Assert.Equal(("A-01-02", "ART002", "2"), (Texto(h, "IngUbicacion"), Texto(h, "RegIdArt"), Texto(h, "RegLeidos")));
            h.Do("tap BtnSiguiente");
            Assert.Equal("B-01-01", Texto(h, "IngUbicacion"));
            h.Do("tap BtnSiguiente");
            Assert.Equal("A-01-01", Texto(h, "IngUbicacion"));
            h.Do("tap BtnAnterior");
            Assert.Equal(("B-01-01", "ART004"), (Texto(h, "IngUbicacion"), Texto(h, "RegIdArt")));

            Leer(h, "B-01-01", "ART004");
            // BtnIgual stays on the current line: B-01-01 with 1 read and 3 pending, and the
            // location stays locked.
            h.Do("tap BtnIgual");
            Assert.Equal(("B-01-01", "1", "3"), (Texto(h, "IngUbicacion"), Texto(h, "RegLectura"), Texto(h, "RegLeidos")));
            Assert.False(h.Find<Entry>("IngUbicacion").IsEnabled);
        }
    }

    [Fact]
    public void ListaDePendientesEligeLinea()
    {
        var (e, h) = Abrir("Egresos");
        using (e)
        {
            // The pending list is opened from the toolbar item's commands.
            h.Do("tap ToolbarItem");
            h.Do("tap cmdPendientes");
            var s = h.Do("show");
            Assert.Contains("Picker dtpListado: Diferencias Cod Base", s);
            Assert.Contains("[0] Ubicacion | Articulo | Pendiente | Lectura", s);
            // Row 0 is the header, so the seeded lines start at index 1.
            Assert.Contains("[3] B-01-01 | ART004 | 4 | 0", s);

            // Picking a row returns to Egresos on that line.
            h.Do("select lstDatos 3");
            s = h.Do("show");
            Assert.Contains("== Egresos ==", s);
            Assert.Equal(("B-01-01", "ART004"), (Texto(h, "IngUbicacion"), Texto(h, "RegIdArt")));
        }
    }

    [Fact]
    public void VerificacionConSusFiltros()
    {
        var (e, h) = Abrir("Verificacion");
        using (e)
        {
            var s = h.Do("show");
            // The first filter lists only lines with a difference, so ART001 (3 of 3) is left out.
            Assert.Contains("[0] Articulo | Lectura | Verificado | Diferencia", s);
            Assert.Contains("[1] ART002 | 2 | 1 | 1", s);
            Assert.Contains("[2] ART004 | 4 | 0 | 4", s);
            Assert.DoesNotContain("ART001", s);

            // Filter 3 lists every line, and filter 4 lists by LPN with the code shortened after
            // "...".
            h.Do("pick dtpListado 3");
            s = h.Do("show");
            Assert.Contains("[1] ART001 | 3 | 3 | 0", s);
            Assert.Contains("[3] ART004 | 4 | 0 | 4", s);

            h.Do("pick dtpListado 4");
            s = h.Do("show");
            Assert.Contains("[0] Lpn | Articulo | Verificado", s);
            Assert.Contains("[1] ...201 | ART001 | 3", s);
            Assert.Contains("[3] ...202 | ART004 | 0", s);
        }
    }
}
