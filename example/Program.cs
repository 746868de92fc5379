// The app's start on the console: what MainApplication/MainActivity do on Android, with the console as the screen.
Maui.Host.ConsoleHost.Run(TorraRex.MauiProgram.CreateMauiApp, Console.In, Console.Out);
