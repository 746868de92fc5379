/*
 * Exposes the running app's dependency container and resolves registered services from it by type.
 */
using Microsoft.Extensions.DependencyInjection;

namespace TorraRex.Servicios;
public class ServicioHelper
{
    /// <summary>
    /// The null-forgiving operator only silences warnings; an unregistered type still comes back
    /// null.
    /// </summary>
    public static TService GetService<TService>() => Current.GetService<TService>()!;

    public static IServiceProvider Current => IPlatformApplication.Current!.Services;
}
