/*
 * Drives a two-step putaway scan. First a location is read and checked against the current
 * deposit. Then LPNs are read one at a time, and the REST API stores each one in that accepted
 * location. The accepted location is kept in ubicok, and GrabarLPN will not save while ubicok is
 * empty or differs from what the location field now shows, so the location has to be validated
 * first. After each step an AlmacenajeMensaje carrying "U", "L" or "CerrarT" is sent for a
 * listening view to act on. The task id and the relocation flag are fixed when the model is built.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using TorraRex.Servicios;
using TorraRex.Utilidades;

namespace TorraRex.VistasModelos
{
    public class AlmacenajeModelo : MvvmHelpers.BaseViewModel
    {
        /// <summary>
        /// Task id sent in every request string this model builds; the constructor sets it once.
        /// </summary>
        readonly int IdDocUnif;
        /// <summary>
        /// Passed through as the last field of the search and save requests; concatenating a bool
        /// writes "True" or "False".
        /// </summary>
        readonly bool EsCambioUbicacion;

        bool proc;
        public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }

        string ubic;
        public string Ubicacion { get => ubic; set => SetProperty(ref ubic, value); }

        string lpn;
        public string LPN { get => lpn; set => SetProperty(ref lpn, value); }

        string ultlpn;
        public string LblUltLpn { get => ultlpn; set => SetProperty(ref ultlpn, value); }

        /// <summary>
        /// Location last accepted by ValidarUbicacion; empty means no location is accepted. It is
        /// reset at the start of each validation so a failed check leaves no old location behind.
        /// </summary>
        string ubicok = "";

        public IAsyncRelayCommand UbicacionEnter => new AsyncRelayCommand(ValidarUbicacion);
        public IAsyncRelayCommand LPNEnter => new AsyncRelayCommand(GrabarLPN);
        public IAsyncRelayCommand CerrarTarea_Click => new AsyncRelayCommand(CerrarTarea);

        public AlmacenajeModelo(int idDocUnif, bool esCambioUbicacion)
        {
            IdDocUnif = idDocUnif;
            EsCambioUbicacion = esCambioUbicacion;
        }

        private async Task ValidarUbicacion()
        {
            ubicok = "";
            if (string.IsNullOrWhiteSpace(Ubicacion))
            {
                await Pta.MensajeAsync("Ingrese la Ubicacion");
                Enviar("U");
                return;
            }
            // Normalized before the query so that the stored ubicok matches the Trim().ToUpper()
            // comparison GrabarLPN makes later.
            Ubicacion = Ubicacion.Trim().ToUpper();
            EnProceso = true;
            var ubicdep = await ApiRest.ConsUbicacionDep(Psi.IdDeposito, Ubicacion, true);
            EnProceso = false;
            // On a null result the field is cleared and message "U" asks for the location again.
            if (ubicdep == null)
            {
                Ubicacion = "";
                Enviar("U");
                return;
            }
            ubicok = Ubicacion;
            Enviar("L");
        }

        private async Task GrabarLPN()
        {
            if (string.IsNullOrWhiteSpace(LPN)) return;
            // Example: after "A01" is accepted, if the user edits the field to "a02", then "A01"
            // != "A02" blocks the save and the location is asked for again.
            if (ubicok == "" || ubicok != Ubicacion?.Trim().ToUpper())
            {
                await Pta.MensajeAsync("Ingrese la Ubicacion");
                LPN = "";
                Enviar("U");
                return;
            }
            // Busca la LPN leida (puede leerse solo su numero) dentro de la tarea
            EnProceso = true;
            // The request is one semicolon-joined string, LPN;task id;deposit;flag, for example
            // "123;45;2;False".
            var buscada = await ApiRest.BuscarLPN(LPN.Trim() + ";" + IdDocUnif + ";" + Psi.IdDeposito + ";" + EsCambioUbicacion);
            EnProceso = false;
            if (buscada == null)
            {
                LPN = "";
                Enviar("L");
                return;
            }
            // The Desc of the first result is saved as the LPN id, so a partial read resolves to
            // the full LPN.
            string idlpn = buscada.First().Desc;
            EnProceso = true;
            var grabo = await ApiRest.GrabarAlmaUbic(IdDocUnif + ";" + idlpn + ";" + ubicok + ";" + Psi.UsuActual + ";" + Psi.IdDeposito + ";" + EsCambioUbicacion);
            EnProceso = false;
            LPN = "";
            // Id = LPN de la tarea que faltan almacenar
            if (grabo != null) LblUltLpn = "Ult. LPN: " + idlpn + " en " + ubicok + (grabo.First().Id == 0 ? " (Tarea Completa)" : "");
            Enviar("L");
        }

        private async Task CerrarTarea()
        {
            // Closing needs a confirmation, and only a non-null response sends "CerrarT".
            if (!await Pta.Pregunta("Desea Cerrar la Tarea ?")) return;
            EnProceso = true;
            var resp = await ApiRest.CerrarTarea(IdDocUnif + ";" + Psi.UsuActual);
            EnProceso = false;
            if (resp != null) Enviar("CerrarT");
        }

        /// <summary>
        /// Sent through the default weak-reference messenger, so receivers registered there get it
        /// without this model holding a reference to them.
        /// </summary>
        private static void Enviar(string valor) => WeakReferenceMessenger.Default.Send(new AlmacenajeMensaje(valor));

        public class AlmacenajeMensaje : ValueChangedMessage<string>
        {
            public AlmacenajeMensaje(string value) : base(value)
            {
            }
        }
    }
}
