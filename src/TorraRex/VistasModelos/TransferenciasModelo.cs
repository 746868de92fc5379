/*
 * Reuses the reading flow of ConteosModelo and overrides two things: the API call that saves a
 * reading, and the focus request for the lot field. Two menu commands first hide the options
 * panel. One opens a comparison list for the same document. The other asks for confirmation and
 * closes the task through the API. Only when the API answers with a non-null value does it set a
 * preference flag and message the view to close.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;
using TorraRex.Vistas;

namespace TorraRex.VistasModelos
{
    // La lectura (ubicacion, articulo, cantidad, vencimiento y lote) es la del conteo; se graba como transferencia.
    public class TransferenciasModelo : ConteosModelo
    {
        bool usau = true;
        public bool UsaUbica { get => usau; set => SetProperty(ref usau, value); }

        bool verop;
        public bool VerOpciones { get => verop; set => SetProperty(ref verop, value); }

        /// <summary>
        /// Each get builds a new command; this one just flips the panel's visibility.
        /// </summary>
        public ICommand Opciones_Click => new Command(() => VerOpciones = !VerOpciones);
        public IAsyncRelayCommand Comparar_Click => new AsyncRelayCommand(Comparar);
        public IAsyncRelayCommand CerrarTarea_Click => new AsyncRelayCommand(CerrarTarea);

        public TransferenciasModelo(int idDocUnif) : base(idDocUnif)
        {
        }

        private async Task Comparar()
        {
            VerOpciones = false;
            await Shell.Current.Navigation.PushAsync(new ListadeDatos(IdDocUnif, "", "1;1;1;0;0", "A", "", false, ""));
        }

        private async Task CerrarTarea()
        {
            VerOpciones = false;
            if (!await Pta.Pregunta("Desea Cerrar la Tarea ?")) return;
            EnProceso = true;
            var resp = await ApiRest.CerrarTarea(IdDocUnif + ";" + Psi.UsuActual);
            EnProceso = false;
            // A null answer stops here, so neither the preference flag is set nor the close
            // message sent.
            if (resp == null) return;
            Preferences.Set("ActSalirTAREAS", "S");
            WeakReferenceMessenger.Default.Send(new TransferenciasMensaje("CerrarTarea"));
        }

        protected override Task<IEnumerable<DatosArtic>> GrabarLectura(string param) => ApiRest.GrabarLecturaTransfer(param);

        protected override void Foco(string control)
        {
            // Only the lot control "L" is passed on to the view as a focus message; any other
            // control name is dropped.
            if (control == "L") WeakReferenceMessenger.Default.Send(new TransferenciasMensaje("IngLote_Focus"));
        }

        public class TransferenciasMensaje : ValueChangedMessage<string>
        {
            public TransferenciasMensaje(string value) : base(value)
            {
            }
        }
    }
}
