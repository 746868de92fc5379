// Stand-in for the company's WMS web service: runs it, e.g. dotnet run --project stubs/WmsServer -- --urls http://127.0.0.1:5080
var app = WmsServer.Servidor.Crear(args);
app.Start();
Console.WriteLine("WmsServer escuchando en " + string.Join(", ", app.Urls));
app.WaitForShutdown();
