/*
 * Binds the page to a LoginModelo, focuses IngUsuario once the page has loaded, and then moves
 * focus between IngUsuario, IngClave and cmdIngreso whenever a LoginMensaje message arrives.
 */
using CommunityToolkit.Mvvm.Messaging;
using TorraRex.VistasModelos;

namespace TorraRex.Vistas;

public partial class Login : ContentPage
{
    public Login()
    {
        InitializeComponent();

        BindingContext = new VistasModelos.LoginModelo();

        Loaded += Iniciar;

        // The page registers itself as the recipient, and any message value other than "U", "C" or
        // "I" leaves focus unchanged.
        WeakReferenceMessenger.Default.Register<LoginModelo.LoginMensaje>(this, (r, m) =>
        {
            switch (m.Value)
            {
                case "U":
                    IngUsuario.Focus();
                    break;
                case "C":
                    IngClave.Focus();
                    break;
                case "I"://cmdIngreso
                    cmdIngreso.Focus();
                    break;
            }
        });
    }

    void Iniciar(object sender, EventArgs e)
    {
        IngUsuario.Focus();
    }
}
