namespace TorraRex.Vistas;

// Página de prueba del menú (AppShell la declara oculta).
public class Prueba : ContentPage { }
