/*
 * Gives each test a fresh device: a temporary data folder passed to the app through MAUI_APPDATA,
 * the app's static connection and session fields reset by reflection, and a local web service
 * started on a free loopback port. Tests call Iniciar, then Configurar with that service's Url,
 * then Ingresar, and dispose the environment to stop the server and delete the folder. Parallel
 * test runs are disabled for the assembly because every environment rewrites process-wide
 * environment variables and static fields.
 */
using System.Reflection;
using Maui.Host;
using Microsoft.AspNetCore.Builder;
using TorraRex.Servicios;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorraRex.Tests;

// Un dispositivo nuevo (carpeta de datos vacía) frente a un servicio web propio en un puerto libre de 127.0.0.1.
public sealed class Entorno : IDisposable
{
    readonly WebApplication servidor;
    readonly string carpeta = Directory.CreateTempSubdirectory("torrarex").FullName;

    public string Url { get; }
    public ConsoleHost App { get; private set; }

    public Entorno()
    {
        Environment.SetEnvironmentVariable("MAUI_APPDATA", carpeta);
        // Un proceso de la app por dispositivo: la conexión local y la sesión (estáticas) empiezan vacías.
        var cnx = typeof(BaseDato).GetField("cnx", BindingFlags.NonPublic | BindingFlags.Static);
        (cnx.GetValue(null) as IDisposable)?.Dispose();
        // The old connection is disposed before the field is cleared, so it is not left open on
        // the previous test's folder.
        cnx.SetValue(null, null);
        foreach (var f in typeof(Psi).GetFields(BindingFlags.Public | BindingFlags.Static))
            f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
        servidor = WmsServer.Servidor.Crear(new[] { "--urls", "http://127.0.0.1:0" });
        servidor.StartAsync().GetAwaiter().GetResult();
        // Port 0 lets the operating system pick a free port, so the real address is only known
        // from Urls after the server has started.
        Url = servidor.Urls.First();
    }

    public ConsoleHost Iniciar() => App = new ConsoleHost(MauiProgram.CreateMauiApp);

    public void Configurar(int empresa = 0, int equipo = 0)
    {
        App.Do($"type UrlApiRest {Url}");
        App.Do("tap cmdSincronizar");
        App.Do($"pick dtpEmpresa {empresa}");
        App.Do($"pick dtpEquipo {equipo}");
        App.Do("tap cmdConfigurar");
    }

    public void Ingresar(string usuario, string clave)
    {
        App.Do($"type IngUsuario {usuario}");
        App.Do("enter IngUsuario");
        App.Do($"type IngClave {clave}");
        App.Do("enter IngClave");
    }

    public void Dispose()
    {
        servidor.StopAsync().GetAwaiter().GetResult();
        servidor.DisposeAsync().AsTask().GetAwaiter().GetResult();
        // The delete is recursive, so everything the app wrote under the folder goes with it.
        Directory.Delete(carpeta, true);
    }
}
