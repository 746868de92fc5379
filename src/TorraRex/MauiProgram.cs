/*
 * Builds the MauiApp with App as its application and the Community Toolkit registered.
 */
using CommunityToolkit.Maui;

namespace TorraRex;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>().UseMauiCommunityToolkit();
        return builder.Build();
    }
}
