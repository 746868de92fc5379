/*
 * Covers login with a password or a card, the menu built from each user's permissions, rejected
 * input, and opening tasks by typed code from the home screen. Configurado prepares and configures
 * the device without logging in. Menu pulls the single "menu: " line from the shown screen and
 * splits it into items. After login, the static session in Psi is checked directly alongside the
 * screen.
 */
using Maui.Host;
using TorraRex.Servicios;

namespace TorraRex.Tests;

// Ingreso al sistema, el menú según permisos y el código de tarea en Inicio.
public class LoginTests
{
    /// <summary>
    /// [6..] drops the six-character "menu: " prefix; Single throws if that line is missing or
    /// appears twice.
    /// </summary>
    static string[] Menu(ConsoleHost h) => h.Do("show").Split('\n').Single(l => l.StartsWith("menu: "))[6..].Split(" | ");

    static (Entorno, ConsoleHost) Configurado()
    {
        var e = new Entorno();
        var h = e.Iniciar();
        e.Configurar();
        return (e, h);
    }

    [Fact]
    public void IngresoConClaveMuestraInicioYElMenuSegunPermisos()
    {
        var (e, h) = Configurado();
        using (e)
        {
            e.Ingresar("admin", "1234");
            Assert.Contains("Label: Ana Admin", h.Do("show"));
            // The session holds the logged-in user's id and name; the second user in these tests
            // has id 2.
            Assert.Equal((1, "Ana Admin"), (Psi.UsuActual, Psi.UsuNombre));
            Assert.Equal(new[] { "Inicio", "Ingresos", "Egresos", "Verificacion", "Almacenaje", "Cambio de Ubicacion", "Consulta de Stock", "Consulta Ubicacion",
                                 "Conteos", "Impresion de Etiquetas", "Transferencias", "Configuracion", "Cambio de Equipo", "Salir" }, Menu(h));

            // Otro operario, con solo Ingresos y Egresos
            h = e.Iniciar();
            // A fresh app host on the same device and server logs in the second user, whose
            // narrower menu lacks the configuration entries.
            e.Ingresar("oper", "1111");
            Assert.Contains("Label: Oscar Operario", h.Do("show"));
            Assert.Equal(new[] { "Inicio", "Ingresos", "Egresos", "Consulta de Stock", "Consulta Ubicacion", "Impresion de Etiquetas", "Transferencias", "Salir" }, Menu(h));

            h.Do("menu Salir");
            // Choosing Salir is expected to quit the host.
            Assert.True(h.Quitted);
        }
    }

    [Fact]
    public void IngresoConTarjeta()
    {
        using var e = new Entorno();
        var h = e.Iniciar();
        h.Do($"type UrlApiRest {e.Url}");
        h.Do("tap cmdSincronizar");
        // Turning the card switch on before configuring removes the password field, so the card
        // code alone logs the user in.
        h.Do("toggle swtIngTarjeta");
        h.Do("pick dtpEmpresa 0");
        h.Do("pick dtpEquipo 0");
        h.Do("tap cmdConfigurar");
        Assert.DoesNotContain("IngClave", h.Do("show"));

        h.Do("type IngUsuario 900002");
        h.Do("enter IngUsuario");
        Assert.Contains("Label: Oscar Operario", h.Do("show"));
        Assert.Equal(2, Psi.UsuActual);
    }

    [Fact]
    public void ClaveErroneaYCamposVacios()
    {
        var (e, h) = Configurado();
        using (e)
        {
            // Pressing enter on an empty user and tapping login without a password each raise
            // their own alert.
            h.Do("enter IngUsuario");
            Assert.Equal("Ingrese Usuario", h.Alerts.Last());
            h.Do("type IngUsuario admin");
            h.Do("tap cmdIngreso");
            Assert.Equal("Ingrese Contraseña", h.Alerts.Last());

            e.Ingresar("admin", "9999");
            Assert.Equal("Usuario o Clave incorrecta", h.Alerts.Last());
            // A rejected login leaves the Login page on screen.
            Assert.StartsWith("== Login ==", h.Do("show"));

            // La clave llega entera al servidor: "1234#" no es "1234"
            e.Ingresar("admin", "1234#");
            Assert.StartsWith("== Login ==", h.Do("show"));
        }
    }

    [Fact]
    public void CodigoDeTareaAbreRecepcionYConteo()
    {
        var (e, h) = Configurado();
        using (e)
        {
            e.Ingresar("admin", "1234");
            h.Do("type IngTarea OCC101");
            h.Do("enter IngTarea");
            Assert.StartsWith("== Ingreso ==", h.Do("show"));

            h.Do("back");
            // The lower-case prefix is accepted, and a different prefix opens a different page.
            h.Do("type IngTarea uco501");
            h.Do("enter IngTarea");
            Assert.StartsWith("== Conteo ==", h.Do("show"));
        }
    }

    [Fact]
    public void CodigoDeTareaRechazado()
    {
        var (e, h) = Configurado();
        using (e)
        {
            e.Ingresar("admin", "1234");
            // A code that is too short or too long fails validation, an unknown prefix fails
            // recognition, and a valid prefix with no such task names the number; each case leaves
            // the user on Inicio.
            foreach (var (codigo, mensaje) in new[] { ("OC1", "Numero de Tarea no Valido"), ("OCC1234567890", "Numero de Tarea no Valido"),
                                                     ("XYZ123", "Tipo de Documento No Reconocido"), ("OCC999", "No existe la Tarea 999") })
            {
                h.Do($"type IngTarea {codigo}");
                h.Do("enter IngTarea");
                Assert.Equal(mensaje, h.Alerts.Last());
                Assert.StartsWith("== Inicio ==", h.Do("show"));
            }
        }
    }
}
