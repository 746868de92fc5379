/*
 * Signs the user in either by card, where a single user field receives the card read, or manually
 * with user and password. Enter on the user field moves to the password, or in card mode goes
 * straight to Ingresar, and focus moves through LoginMensaje codes U and C. A successful login
 * stores the user's id, name and permission list in Psi and replaces the main page with AppShell.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Windows.Input;
using TorraRex.Servicios;
using TorraRex.Utilidades;

namespace TorraRex.VistasModelos;

public class LoginModelo : MvvmHelpers.BaseViewModel
{
    bool proc;
    /// <summary>
    /// Setting EnProceso also turns the login button off while a request runs and back on after it.
    /// </summary>
    public bool EnProceso { get => proc; set { SetProperty(ref proc, value); BotonIngreso = !value; } }

    bool vpan = true;
    public bool VerPanelIngreso { get => vpan; set => SetProperty(ref vpan, value); }

    bool bman;
    public bool BotonManual { get => bman; set => SetProperty(ref bman, value); }

    bool bing = true;
    public bool BotonIngreso { get => bing; set => SetProperty(ref bing, value); }

    string usu;
    public string Usuario { get => usu; set => SetProperty(ref usu, value); }

    string cla;
    public string Clave { get => cla; set => SetProperty(ref cla, value); }

    bool tarj;
    public bool EsTarjeta { get => tarj; set => SetProperty(ref tarj, value); }

    bool vcla;
    public bool VerFrameClave { get => vcla; set => SetProperty(ref vcla, value); }

    bool ucla;
    public bool UsaClave { get => ucla; set => SetProperty(ref ucla, value); }

    string musu;
    public string MostrarUsuario { get => musu; set => SetProperty(ref musu, value); }

    public ICommand Manual_Click => new Command(() => { ModoTarjeta(false); Enviar("U"); });
    public IAsyncRelayCommand UsuarioEnter => new AsyncRelayCommand(IrClave);
    public IAsyncRelayCommand ClaveEnter => new AsyncRelayCommand(Ingresar);
    public IAsyncRelayCommand Ingreso_Click => new AsyncRelayCommand(Ingresar);

    public LoginModelo()
    {
        // Parameters are loaded first, then the screen starts in card mode when the IngTarjeta
        // preference is true.
        Psi.CargarParametros();
        ModoTarjeta(Preferences.Get("IngTarjeta", false));
    }

    // Con tarjeta: solo el campo de la tarjeta (oculto); manual: usuario y contraseña
    void ModoTarjeta(bool conTarjeta)
    {
        EsTarjeta = conTarjeta;
        // Card mode hides the password frame and shows the Manual button; Manual_Click switches to
        // manual mode and nothing here switches back.
        VerFrameClave = UsaClave = !conTarjeta;
        BotonManual = conTarjeta;
        MostrarUsuario = conTarjeta ? "Pase su Tarjeta" : "Ingrese Usuario";
    }

    static void Enviar(string valor) => WeakReferenceMessenger.Default.Send(new LoginMensaje(valor));

    async Task IrClave()
    {
        if (string.IsNullOrWhiteSpace(Usuario))
        {
            await Pta.MensajeAsync(EsTarjeta ? "Pase su Tarjeta" : "Ingrese Usuario");
            Enviar("U");
        }
        else if (EsTarjeta)
            await Ingresar();
        else
            Enviar("C");
    }

    async Task Ingresar()
    {
        if (string.IsNullOrWhiteSpace(Usuario))
        {
            await Pta.MensajeAsync(EsTarjeta ? "Pase su Tarjeta" : "Ingrese Usuario");
            Enviar("U");
            return;
        }
        // A password is required only in manual mode; card mode sends an empty one.
        if (!EsTarjeta && string.IsNullOrEmpty(Clave))
        {
            await Pta.MensajeAsync("Ingrese Contraseña");
            Enviar("C");
            return;
        }
        EnProceso = true;
        var r = await ApiRest.IngresoAlSistema(Usuario.Trim(), EsTarjeta ? "" : Clave, EsTarjeta);
        EnProceso = false;
        // On failure the password is cleared, and in card mode the card text too, so the next
        // swipe starts empty.
        if (r == null)
        {
            Clave = "";
            if (EsTarjeta) Usuario = "";
            Enviar(EsTarjeta ? "U" : "C");
            return;
        }
        // Primera fila: Id y nombre del usuario; las siguientes: los códigos de permiso
        Psi.UsuActual = r.First().Id;
        Psi.UsuNombre = r.First().Desc;
        // Every row after the first adds its Id to a comma-joined list; e.g. rows 7, P1, P2 give
        // user 7 with permissions 'P1,P2'.
        Psi.Permisos = string.Join(",", r.Skip(1).Select(p => p.Id));
        // Replacing MainPage leaves the login screen for the application shell.
        Application.Current.MainPage = new AppShell();
    }

    public class LoginMensaje : ValueChangedMessage<string>
    {
        public LoginMensaje(string value) : base(value)
        {
        }
    }
}
