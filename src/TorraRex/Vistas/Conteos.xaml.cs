/*
 * Drives a counting-task page: the constructor keeps the task record, binds a ConteosModelo for
 * its IdDocUnif, and subscribes to that model's messages to move focus between entry fields. When
 * the page loads, Iniciar resets the inputs and shows expiry and lot fields according to
 * Psi.UsaVencLote. It then fetches the task details through ApiRest while a busy indicator runs,
 * and if any rows return it shows the task description and sends "U".
 */
using TorraRex.Modelos;
using TorraRex.VistasModelos;
using TorraRex.Servicios;
using CommunityToolkit.Mvvm.Messaging;

namespace TorraRex.Vistas;

public partial class Conteos : ContentPage
{
    private readonly ColTarea regConteo;
    public Conteos(ColTarea reg)
    {
        regConteo = reg;
        InitializeComponent();
        BindingContext = new ConteosModelo(reg.IdDocUnif);
        WeakReferenceMessenger.Default.Register<ConteosModelo.ConteosMensaje>(this, (r, m) =>
        {
            // Only the text before the first comma picks the field, so "A,123" focuses
            // IngArticulo; unknown codes leave focus unchanged.
            switch (m.Value.Split(',')[0])
            {
                case "U":
                    IngUbicacion.Focus();
                    break;
                case "A":
                    IngArticulo.Focus();
                    break;
                case "C":
                    IngLectura.Focus();
                    break;
                case "F":
                    IngVencim.Focus();
                    break;
                case "L":
                    IngLote.Focus();
                    break;
            };
        });
        Loaded += Iniciar;
    }

    private async void Iniciar(object sender, EventArgs e)
    {
        Mas.IsVisible = true;
        IngArticulo.Text = string.Empty;
        IngLectura.IsEnabled = regConteo.DigitarCant;
        // Mas.IsVisible was just set true, so a quantity that is not typed defaults to "1" here.
        if (regConteo.DigitarCant) IngLectura.Text = ""; else
        if (Mas.IsVisible) IngLectura.Text = "1"; else IngLectura.Text = "-1";
        IngLote.Text = "";
        // A value of 1 shows only the expiry date; 2 shows both expiry and lot.
        if (Psi.UsaVencLote > 0) IngVencim.IsVisible = true;
        if (Psi.UsaVencLote == 2) IngLote.IsVisible = true;
        HabilitarControles(true);
        // The filter is sent as a text condition; the indicator runs only while this call is
        // awaited.
        var det = await ApiRest.ConsColTareaDet("IdDocUnif = " + regConteo.IdDocUnif.ToString(),false,"");
        HabilitarControles(false);
        if (det != null && det.Any())
        {
            Tarea.Text = regConteo.Descripcion;
            WeakReferenceMessenger.Default.Send(new ConteosModelo.ConteosMensaje("U"));
        }
        IngUbicacion.Focus();
    }

    private void HabilitarControles(bool Habilitar)
    {
        EnProceso.IsVisible = Habilitar;
        EnProceso.IsRunning = Habilitar;
    }

    private void Vencim_Seleccion(object sender, DateChangedEventArgs e)
    {
        // Picking an expiry date moves input straight on to the lot.
        IngLote.Focus();
    }
}
