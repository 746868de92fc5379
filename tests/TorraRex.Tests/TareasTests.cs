/*
 * Checks that each menu lists only its own task types for the device's warehouse, and that a task
 * opens either by selecting it or by a row button. Iniciar configures the first company and
 * equipment and logs in as admin.
 */
using Maui.Host;

namespace TorraRex.Tests;

// Listas de tareas (Tareas) por tipo y apertura de la tarea elegida.
// Seed, deposito 1: OCC 101, OCC 102, IMP 111, TRE 121, ORM 131 (OCC 151 es del deposito 3); ENT 201, ENT 202, OEM 211 (zona B); UCO 501, 502.
public class TareasTests
{
    static ConsoleHost Iniciar(Entorno e)
    {
        var h = e.Iniciar();
        e.Configurar();
        e.Ingresar("admin", "1234");
        return h;
    }

    [Fact]
    public void ListaDeIngresosYAbrirTarea()
    {
        using var e = new Entorno();
        var h = Iniciar(e);
        h.Do("menu Ingresos");
        var s = h.Do("show");
        // Five tasks are listed, and the one from the other warehouse is left out.
        Assert.Contains("Coleccion: 5 items", s);
        Assert.Contains("[0] OCC 101 - Textiles Sur", s);
        Assert.Contains("[4] ORM 131 - Remito Mayorista", s);
        Assert.DoesNotContain("OCC 151", s);

        h.Do("select Coleccion 0");
        Assert.Contains("Label Tarea: OCC 101 - Textiles Sur", h.Do("show"));

        h.Do("back");
        // The "#1" suffix targets the button on the second row, which opens that row's task.
        h.Do("tap CmdModificar#1");
        s = h.Do("show");
        Assert.Contains("== Ingreso ==", s);
        Assert.Contains("Label Tarea: OCC 102 - Distribuidora Norte", s);
    }

    [Fact]
    public void CadaMenuListaSuTipo()
    {
        using var e = new Entorno();
        var h = Iniciar(e);
        h.Do("menu Egresos");
        var s = h.Do("show");
        Assert.Contains("Coleccion: 3 items", s);
        Assert.Contains("OEM 211", s);
        Assert.DoesNotContain("OCC", s);

        h.Do("menu Conteos");
        s = h.Do("show");
        Assert.Contains("Coleccion: 2 items", s);
        Assert.Contains("UCO 502", s);
    }

    [Fact]
    public void EgresoConZonaSinPendientesNoAbre()
    {
        using var e = new Entorno();
        var h = Iniciar(e);
        h.Do("menu Egresos");
        // The queued "a" answers the zone prompt, and the button shows it in upper case.
        h.Answers.Enqueue("a");
        h.Do("tap Barra");
        Assert.Contains("Button Barra: Zona: A", h.Do("show"));

        // Index 2 is the third outbound task, which has nothing pending for zone A, so it stays
        // unopened.
        h.Do("select Coleccion 2");
        Assert.Contains("La Zona A no tiene pendientes en la Tarea", h.Alerts);
        Assert.Contains("Seleccione una Tarea", h.Do("show"));

        // A second tap with no queued answer leaves no zone, and the same task then opens.
        h.Do("tap Barra");
        Assert.Contains("Button Barra: Sin Zonas", h.Do("show"));
        h.Do("select Coleccion 2");
        Assert.Contains("Label Tarea: OEM 211 - Pedido Web", h.Do("show"));
    }
}
