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

        WeakReferenceMessenger.Default.Register<LoginModelo.LoginMensaje>(this, (r, m) =>
        {
            switch (m.Value)
            {
                case "U":
                    Loaded += delegate { IngUsuario.Focus(); };
                    break;
                case "C":
                    Loaded += delegate { IngClave.Focus(); };
                    break;
                case "I"://cmdIngreso
                    Loaded += delegate { cmdIngreso.Focus(); };
                    break;
            }
        });
    }

    void Iniciar(object sender, EventArgs e)
    {
        IngUsuario.Focus();
    }
}
