/*
 * Drives the collector app through a console host against the stub web service, covering put-away
 * (UCA), counting (UCO) and transfer (UTR) tasks. Each test gets a fresh environment from Abrir,
 * uses it in a using block and reads fields with Leer, which types a value and presses Enter.
 * Assertions check screen text, focus and alerts. Refused input shows up as ALERT lines in the
 * output of Enter.
 */
using Maui.Host;

namespace TorraRex.Tests;

// Almacenaje (UCA), Conteos (UCO) y Transferencias (UTR), cada uno abierto desde su lista de tareas.
public class AlmacenajeTests
{
    /// <summary>
    /// Starts the host, configures the device, logs in as admin and opens the task whose list line
    /// contains the given text. The caller owns the returned Entorno and must dispose it.
    /// </summary>
    static (Entorno, ConsoleHost) Abrir(string menu, string tarea, int equipo = 0)
    {
        var e = new Entorno();
        var h = e.Iniciar();
        e.Configurar(equipo: equipo);
        e.Ingresar("admin", "1234");
        AbrirTarea(h, menu, tarea);
        return (e, h);
    }

    /// <summary>
    /// The task may show up in the output of the menu command or only in a later show, so both
    /// outputs are searched. The list index in the leading brackets is selected: "[2] UCA 401 ..."
    /// selects 2. First throws when no line holds the text.
    /// </summary>
    static void AbrirTarea(ConsoleHost h, string menu, string tarea)
    {
        var linea = h.Do("menu " + menu).Split('\n').Concat(h.Do("show").Split('\n')).First(l => l.Contains(tarea));
        h.Do("select Coleccion " + linea.Trim().Split(']')[0].TrimStart('['));
    }

    /// <summary>
    /// Returns the output of Enter, which carries any ALERT that the read raised.
    /// </summary>
    static string Leer(ConsoleHost h, string campo, string valor)
    {
        h.Do($"type {campo} {valor}");
        return h.Do($"enter {campo}");
    }

    [Fact]
    public void AlmacenaDosLpnYCierraLaTarea()
    {
        var (e, h) = Abrir("Almacenaje", "UCA 401");
        using (e)
        {
            Leer(h, "IngUbicacion", "b-01-02");
            Assert.True(h.Find<Entry>("IngLPN").IsFocused);
            // A bare number is accepted: 102 is stored as LPN00000000102, and the location shows
            // upper-cased.
            Leer(h, "IngLPN", "102");
            Assert.Contains("Ult. LPN: LPN00000000102 en B-01-02", h.Do("show"));
            Leer(h, "IngLPN", "LPN00000000103");
            // Storing the second LPN leaves nothing pending, so the status adds "(Tarea
            // Completa)".
            Assert.Contains("Ult. LPN: LPN00000000103 en B-01-02 (Tarea Completa)", h.Do("show"));

            // The answer is queued before the tap so that it answers the confirmation the close
            // raises.
            h.Answers.Enqueue("s");
            h.Do("tap cmdCerrarTarea");
            var lista = h.Do("show");
            Assert.Contains("UCA 402", lista);
            Assert.DoesNotContain("UCA 401", lista);
            // The only alert allowed here is the close confirmation.
            Assert.DoesNotContain(h.Alerts, a => !a.Contains("Cerrar"));

            h.Do("menu Consulta Ubicacion");
            // Enter and show are joined because the result may appear in either output.
            Assert.Contains("LPN00000000103", Leer(h, "IngArtUbicLPN", "B-01-02") + h.Do("show"));
        }
    }

    [Fact]
    public void CuentaSumaYRestaEnLaUbicacion()
    {
        var (e, h) = Abrir("Conteos", "UCO 501");
        using (e)
        {
            Assert.Contains("Label Tarea: UCO 501 - Conteo Pasillo A", h.Do("show"));
            Leer(h, "IngUbicacion", "a-01-01");
            Assert.True(h.Find<Entry>("IngArticulo").IsFocused);
            Leer(h, "IngArticulo", "art001");
            // Lower and upper case are read as the same article, so two reads give 2.
            Leer(h, "IngArticulo", "ART001");
            Assert.Contains("Label RegLectura: 2", h.Do("show"));

            // After Mas the next read subtracts: 2 goes to 1, and the button then shows Menos.
            h.Do("tap Mas");
            var s = Leer(h, "IngArticulo", "ART001") + h.Do("show");
            Assert.Contains("Label RegIdArt: ART001", s);
            Assert.Contains("Label RegDesc: Yerba Mate 1kg", s);
            Assert.Contains("Label RegLectura: 1", s);
            Assert.Contains("Button Menos", s);
            Assert.Empty(h.Alerts);
        }
    }

    [Fact]
    public void TransfiereYCierraLaTarea()
    {
        var (e, h) = Abrir("Transferencias", "UTR 601");
        using (e)
        {
            Assert.True(h.Find<Entry>("IngUbicacion").IsFocused);
            Leer(h, "IngUbicacion", "b-01-01");
            Leer(h, "IngArticulo", "art004");
            // A typed quantity replaces one-unit reads.
            Leer(h, "IngLectura", "5");
            Assert.Contains("Label RegLectura: 5", h.Do("show"));

            // The toolbar item exposes the task commands, cmdCerrarTarea among them.
            h.Do("tap ToolbarItem");
            h.Answers.Enqueue("s");
            h.Do("tap cmdCerrarTarea");
            var lista = h.Do("show");
            Assert.Contains("UTR 602", lista);
            Assert.DoesNotContain("UTR 601", lista);
        }
    }

    [Fact]
    public void RechazaUbicacionLpnYVencimientoInvalidos()
    {
        // Equipo "Colector 02 Vencimientos": usa vencimiento y lote.
        var (e, h) = Abrir("Almacenaje", "UCA 401", equipo: 1);
        using (e)
        {
            Assert.Contains("ALERT: Ubicacion X-00 No existe o No pertenece al Deposito", Leer(h, "IngUbicacion", "x-00"));
            Leer(h, "IngUbicacion", "b-01-02");
            Assert.Contains("ALERT: LPN 999 no existe", Leer(h, "IngLPN", "999"));
            // A refused LPN clears the entry back to its placeholder.
            Assert.Contains("Entry IngLPN: [      Lpn      ]", h.Do("show"));

            h.Do("back");
            AbrirTarea(h, "Conteos", "UCO 501");
            Leer(h, "IngUbicacion", "a-01-01");
            Leer(h, "IngArticulo", "art001");
            // 31-02-27 names no real day, and letters are refused as well. Only 31-12-27 is
            // accepted.
            Assert.Contains("ALERT: Fecha Invalida", Leer(h, "IngVencim", "31-02-27"));
            Assert.Contains("ALERT: Fecha Invalida", Leer(h, "IngVencim", "ab-12-27"));
            Leer(h, "IngVencim", "31-12-27");
            Leer(h, "IngLote", "l9");
            Assert.Contains("Label RegLectura: 1", h.Do("show"));
        }
    }
}
