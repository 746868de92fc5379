using TorraRex.Vistas;

namespace TorraRex;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();

        BindingContext = this;

        // Modificamos el enter (entrada de usuario.
        App.ModificarEnter();

        // Si estan en blanco los siguientes parametros se le muestra la pagina de configuración.
        if (Microsoft.Maui.Storage.Preferences.Get("UrlApiRest", "") == "" ||
            Microsoft.Maui.Storage.Preferences.Get("BaseDatosCreada", false) == false ||
            Microsoft.Maui.Storage.Preferences.Get("IdEmpresa", 0) == 0)
        {
            // The return keeps Login from replacing the configuration page.
            MainPage = new Configuracion();
            return;
        }

        // Mostramos la página login
        MainPage = new Login();
    }
    /// <summary>
    /// Metodo para que al pulsar Enter se ejecute el comando 
    /// </summary>
    static void ModificarEnter()
    {
        Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("MyCustomization", (handler, view) =>
        {
            handler.PlatformView.KeyPress += (object sender, Android.Views.View.KeyEventArgs e) =>
            {
                try
                {
                    //aqui se ejecuta
                    if ((e.KeyCode == Android.Views.Keycode.Tab) || (e.KeyCode == Android.Views.Keycode.Enter))
                    {
                        // Tab and Enter are consumed in both phases, so the native field never
                        // acts on them itself.
                        e.Handled = true;

                        // Both key down and key up raise KeyPress, so acting only on Up runs the
                        // return command once per press.
                        if (e.KeyCode == Android.Views.Keycode.Enter && e.Event.Action == Android.Views.KeyEventActions.Up)
                        {
                            var entry = (Entry)handler.VirtualView;
                            entry.ReturnCommand?.Execute(entry.ReturnCommandParameter);
                        }
                    }
                    else
                    {
                        // Every other key is left to the field's normal handling.
                        e.Handled = false;
                    }
                }
                catch (System.Exception ex)
                {
                    Utilidades.Pta.Mensaje(ex.GetBaseException().Message);
                }
            };
        });
    }
}
