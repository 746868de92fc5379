/*
 * Drives the reading of an incoming task: the operator reads a location, an article, a quantity
 * and, for articles with expiry, a date and possibly a lot. Each Enter command runs one step, then
 * either calls the next step directly or sends an IngresosDetMensaje naming the field to read next
 * ("U", "A", "C", "F" or "L"). ValidarUbicacion checks the location with the server and runs again
 * before each article and before a new LPN is created. Grabar sends the whole read together with
 * the open LPN, if any. Whatever the server answers, it then clears the read and returns to the
 * article. The open LPN is kept in LPNAbierta and in the "LPNenUsoINGRESO" preference; closing it,
 * alone or with the task, sets UltimaLpn for listing and label printing.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Globalization;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;
using TorraRex.Vistas;

namespace TorraRex.VistasModelos
{
    public class IngresosDetModelo : MvvmHelpers.BaseViewModel
    {
        /// <summary>
        /// Task document id; it starts every parameter string sent to the server.
        /// </summary>
        readonly int IdDocUnif;
        string UbicValidada = "";   // ubicacion ya controlada con el servidor
        string UltimaLpn = "";      // para imprimir la ultima etiqueta
        bool ConVenc;               // el articulo leido pide vencimiento

        bool proc;
        public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }

        bool verop;
        public bool VerOpciones { get => verop; set => SetProperty(ref verop, value); }

        bool verab = true;
        public bool VerAbrirLPN { get => verab; set => SetProperty(ref verab, value); }

        string tarea;
        public string LblTarea { get => tarea; set => SetProperty(ref tarea, value); }

        string lpn = "";
        public string LPNAbierta { get => lpn; set => SetProperty(ref lpn, value); }

        string botlpn = "Nueva LPN";
        public string BotonNuevaCerrarLPN { get => botlpn; set => SetProperty(ref botlpn, value); }

        string ubic = "";
        public string Ubicacion { get => ubic; set => SetProperty(ref ubic, value); }

        bool usaubic = true;
        public bool UsaUbica { get => usaubic; set => SetProperty(ref usaubic, value); }

        string artic = "";
        public string Articulo { get => artic; set => SetProperty(ref artic, value); }

        /// <summary>
        /// Each read counts one unless a quantity is typed; CambiarSigno switches this to "-1".
        /// </summary>
        string lect = "1";
        public string Lectura { get => lect; set => SetProperty(ref lect, value); }

        bool usalect;
        public bool UsaLect { get => usalect; set => SetProperty(ref usalect, value); }

        bool esmas = true;
        /// <summary>
        /// Setting EsMas also sets EsMenos to the opposite, so the setter never leaves both equal.
        /// </summary>
        public bool EsMas { get => esmas; set { SetProperty(ref esmas, value); EsMenos = !value; } }

        bool esmenos;
        public bool EsMenos { get => esmenos; set => SetProperty(ref esmenos, value); }

        bool vervl;
        public bool VerVencLote { get => vervl; set => SetProperty(ref vervl, value); }

        string venc = "";
        public string Vencimiento { get => venc; set => SetProperty(ref venc, value); }

        bool usavenc;
        public bool UsaVenc { get => usavenc; set => SetProperty(ref usavenc, value); }

        string lote = "";
        public string Lote { get => lote; set => SetProperty(ref lote, value); }

        bool usalote;
        public bool UsaLote { get => usalote; set => SetProperty(ref usalote, value); }

        string lblart;
        public string LblArticulo { get => lblart; set => SetProperty(ref lblart, value); }

        string lbldesc;
        public string LblDescArt { get => lbldesc; set => SetProperty(ref lbldesc, value); }

        string lbllect;
        public string LblLectura { get => lbllect; set => SetProperty(ref lbllect, value); }

        bool verfija;
        public bool VerUbicFija { get => verfija; set => SetProperty(ref verfija, value); }

        string ubicfija;
        public string UbicacionFija { get => ubicfija; set => SetProperty(ref ubicfija, value); }

        /// <summary>
        /// When ValidarUbicacion runs from this command, its bool result is dropped.
        /// </summary>
        public IAsyncRelayCommand UbicacionEnter => new AsyncRelayCommand(ValidarUbicacion);
        public IAsyncRelayCommand ArticuloEnter => new AsyncRelayCommand(LeerArticulo);
        public IAsyncRelayCommand LecturaEnter => new AsyncRelayCommand(LeerCantidad);
        public IAsyncRelayCommand VencimEnter => new AsyncRelayCommand(LeerVencimiento);
        public IAsyncRelayCommand LoteEnter => new AsyncRelayCommand(Grabar);
        public ICommand MasMenos_Click => new Command(CambiarSigno);
        public ICommand Opciones_Click => new Command(() => VerOpciones = !VerOpciones);
        public IAsyncRelayCommand NuevaCerrarLPN_Click => new AsyncRelayCommand(NuevaCerrarLPN);
        public IAsyncRelayCommand AbrirLPN_Click => new AsyncRelayCommand(AbrirLPN);
        public IAsyncRelayCommand VerLPN_Click => new AsyncRelayCommand(VerLPN);
        public IAsyncRelayCommand Comparar_Click => new AsyncRelayCommand(() => Listar(""));
        public IAsyncRelayCommand ImpEtiq_Click => new AsyncRelayCommand(ImprimirEtiqueta);
        public IAsyncRelayCommand CerrarTarea_Click => new AsyncRelayCommand(CerrarTarea);

        public IngresosDetModelo(int idDocUnif)
        {
            IdDocUnif = idDocUnif;
            VerVencLote = Psi.UsaVencLote > 0;
            // CargarTarea is async void, so the constructor returns before the fixed location is
            // known.
            CargarTarea();
        }

        private async void CargarTarea()
        {
            // Only the first task returned is used; no answer leaves no fixed location.
            var t = (await ApiRest.ConsColTarea(IdDocUnif, "", false, "", false, false))?.FirstOrDefault();
            UbicacionFija = t?.IdUbicacionDefecto ?? "";
            VerUbicFija = UbicacionFija != "";
        }

        private void Enviar(string m) => WeakReferenceMessenger.Default.Send(new IngresosDetMensaje(m));

        private void CambiarSigno()
        {
            EsMas = !EsMas;
            if (!UsaLect) Lectura = EsMas ? "1" : "-1";
        }

        private async Task<bool> ValidarUbicacion()
        {
            // There is nothing to check when the system does not use WMS locations or the location
            // entry is off, as while an LPN is open; callers go on.
            if (Psi.UsaUbicWMS != 1 || !UsaUbica) return true;
            string u = (Ubicacion ?? "").Trim().ToUpper();
            if (u == "")
            {
                await Pta.MensajeAsync("Ingrese la Ubicacion");
                Enviar("U");
                return false;
            }
            // A location equal to the last one the server accepted is not queried again.
            if (u == UbicValidada) return true;
            EnProceso = true;
            var r = await ApiRest.ConsUbicacionDep(Psi.IdDeposito, u, true);
            EnProceso = false;
            // An unknown location, or a failed query, clears the field so it is read again.
            if (r == null || !r.Any())
            {
                Ubicacion = "";
                Enviar("U");
                return false;
            }
            Ubicacion = UbicValidada = u;
            Enviar("A");
            return true;
        }

        private async Task LeerArticulo()
        {
            Articulo = (Articulo ?? "").Trim().ToUpper();
            if (Articulo == "") return;
            // Each article re-checks the location first, which costs a server call only when the
            // location has changed.
            if (!await ValidarUbicacion()) return;
            EnProceso = true;
            // Only the first article returned is used; if there is none, the read is cleared.
            var art = (await ApiRest.ConsArticulo(Psi.IdEmpresa, Articulo, ""))?.FirstOrDefault();
            EnProceso = false;
            if (art == null)
            {
                Articulo = "";
                Enviar("A");
                return;
            }
            LblArticulo = LblDescArt = LblLectura = "";
            // The date is asked for when the system uses expiry (UsaVencLote above 0) and the
            // article has it, and the lot only when UsaVencLote is 2: 1 gives only the date, and 0
            // gives neither.
            ConVenc = Psi.UsaVencLote > 0 && art.Vencim;
            UsaVenc = ConVenc;
            UsaLote = ConVenc && Psi.UsaVencLote == 2;
            // With typed quantities it waits for the quantity; otherwise it checks the default
            // Lectura at once.
            if (UsaLect) Enviar("C");
            else await LeerCantidad();
        }

        private async Task LeerCantidad()
        {
            if (Articulo == "") { Enviar("A"); return; }
            // Zero is refused and the quantity is asked for again.
            int cant = Fto.CTInt(Lectura);
            if (cant == 0)
            {
                await Pta.MensajeAsync("Cantidad no Valida");
                Enviar("C");
                return;
            }
            // Articles with expiry go to the date before saving.
            if (ConVenc) Enviar("F");
            else await Grabar();
        }

        private async Task LeerVencimiento()
        {
            // An invalid date keeps the date field for another try.
            if (!await Sistema.ValidarFecha(Vencimiento))
            {
                Enviar("F");
                return;
            }
            if (UsaLote) Enviar("L");
            else await Grabar();
        }

        private async Task Grabar()
        {
            // Grabar also runs straight from the lot Enter, so the article is checked again here.
            if (Articulo == "") { Enviar("A"); return; }
            // The sign comes only from EsMas: Lectura "-3" with EsMas gives 3, and "3" with
            // EsMenos gives -3.
            int cant = Math.Abs(Fto.CTInt(Lectura)) * (EsMas ? 1 : -1);
            string fven = "";
            if (ConVenc)
            {
                // Accepts day-month-year with dashes and a two- or four-digit year: "5-3-25"
                // becomes 5 March 2025 and is sent as "05-03-2025", while slashes are refused.
                if (!DateTime.TryParseExact(Vencimiento, new[] { "d-M-yy", "d-M-yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime f))
                {
                    await Pta.MensajeAsync("Fecha Invalida");
                    Enviar("F");
                    return;
                }
                fven = f.ToString("dd-MM-yyyy");
                // A lot is required only when UsaLote is on.
                if (UsaLote && (Lote ?? "").Trim() == "")
                {
                    await Pta.MensajeAsync("Ingrese el Lote");
                    Enviar("L");
                    return;
                }
            }
            // The lot is sent only for articles with expiry; LPNAbierta is empty when no LPN is
            // open.
            string param = IdDocUnif + ";" + (Ubicacion ?? "").Trim().ToUpper() + ";" + Articulo + ";" + cant + ";" + fven + ";" +
                           (ConVenc ? (Lote ?? "").Trim().ToUpper() : "") + ";" + LPNAbierta + ";" + Psi.UsuActual;
            EnProceso = true;
            var r = (await ApiRest.GrabarLecturaIngreso(param))?.FirstOrDefault();
            EnProceso = false;
            // Grabo decides the outcome: on success the labels show the saved read; otherwise the
            // server's text or a default message appears, and a null answer shows nothing here.
            if (r != null && r.Grabo)
            {
                LblArticulo = r.Art;
                LblDescArt = r.Des;
                LblLectura = r.Lecturas.ToString();
            }
            else if (r != null) await Pta.MensajeAsync(string.IsNullOrEmpty(r.Resp) ? "Lectura no Grabada" : r.Resp);
            // The read is cleared whatever happened, so the next step is a new article.
            Articulo = "";
            Vencimiento = "";
            Lote = "";
            ConVenc = false;
            if (UsaLect) Lectura = "";
            Enviar("A");
        }

        /// <summary>
        /// A single button: with an LPN open it closes that LPN; otherwise it creates a new one at
        /// an accepted location.
        /// </summary>
        private async Task NuevaCerrarLPN()
        {
            VerOpciones = false;
            if (LPNAbierta != "")
            {
                EnProceso = true;
                var c = await ApiRest.CerrarLpnIngreso(IdDocUnif, LPNAbierta);
                EnProceso = false;
                // A failed close keeps the LPN open.
                if (c == null) return;
                // Kept so that VerLPN and ImprimirEtiqueta can still use the LPN just closed.
                UltimaLpn = LPNAbierta;
                LPNAbierta = "";
                Preferences.Set("LPNenUsoINGRESO", "");
                BotonNuevaCerrarLPN = "Nueva LPN";
                VerAbrirLPN = true;
                // The location entry comes back only when the task has no fixed location.
                UsaUbica = UbicacionFija == "";
                Enviar("U");
                return;
            }
            // A new LPN needs an accepted location first.
            if (!await ValidarUbicacion()) return;
            EnProceso = true;
            var n = (await ApiRest.CrearLpnPallet(true))?.FirstOrDefault();
            EnProceso = false;
            if (n != null) UsarLpn(n.LpnPll, Ubicacion);
        }

        /// <summary>
        /// Shared by new and reopened LPNs: the location is taken as accepted and its entry is
        /// turned off, so ValidarUbicacion skips the check while the LPN stays open.
        /// </summary>
        private void UsarLpn(string idLpn, string ubicacion)
        {
            LPNAbierta = idLpn;
            Preferences.Set("LPNenUsoINGRESO", idLpn);
            // An empty location from the server keeps the current one.
            if (!string.IsNullOrEmpty(ubicacion)) Ubicacion = UbicValidada = ubicacion;
            UsaUbica = false;
            VerAbrirLPN = false;
            BotonNuevaCerrarLPN = "Cerrar LPN";
            Enviar("A");
        }

        private async Task AbrirLPN()
        {
            VerOpciones = false;
            // A cancelled prompt (null) or blank text does nothing.
            string id = (await Pta.PedirTexto("Numero de LPN") ?? "").Trim().ToUpper();
            if (id == "") return;
            EnProceso = true;
            var r = (await ApiRest.AbrirLpnIngreso(IdDocUnif, id))?.FirstOrDefault();
            EnProceso = false;
            // Only a result with Id 0 opens the LPN.
            if (r != null && r.Id == 0) UsarLpn(id, r.Ubicacion);
        }

        private async Task VerLPN()
        {
            // Falls back to the last closed LPN.
            string id = LPNAbierta != "" ? LPNAbierta : UltimaLpn;
            if (id == "")
            {
                await Pta.MensajeAsync("No hay LPN Abierta");
                return;
            }
            await Listar(id);
        }

        // Lineas de la LPN o comparacion de la tarea (cantidad, lectura y diferencia)
        private async Task Listar(string idLpn)
        {
            VerOpciones = false;
            Preferences.Set("SalirINGRESO", "NO");   // la pagina no cierra la LPN al quedar debajo del listado
            // An empty id lists the whole task for comparison; otherwise the lines of that LPN are
            // listed.
            await Shell.Current.Navigation.PushAsync(new ListadeDatos(IdDocUnif, idLpn, idLpn == "" ? "1;1;1;0;0" : "0;1;0;0;0", "A", "", false, ""));
            Preferences.Set("SalirINGRESO", "");
        }

        private async Task ImprimirEtiqueta()
        {
            VerOpciones = false;
            EnProceso = true;
            var r = await ApiRest.GrabarEtiqueta(IdDocUnif + ";" + (LPNAbierta != "" ? LPNAbierta : UltimaLpn) + ";" + Psi.UsuActual + ";" + Psi.IdEquipo);
            EnProceso = false;
            // A null answer shows nothing; otherwise the first Desc is shown, or a default text.
            if (r != null) await Pta.MensajeAsync(r.FirstOrDefault()?.Desc ?? "Etiqueta Enviada");
        }

        private async Task CerrarTarea()
        {
            VerOpciones = false;
            if (!await Pta.Pregunta("Confirma Cerrar la Tarea ?")) return;
            // An open LPN is closed first; if that fails, the task stays open.
            if (LPNAbierta != "")
            {
                EnProceso = true;
                var c = await ApiRest.CerrarLpnIngreso(IdDocUnif, LPNAbierta);
                EnProceso = false;
                if (c == null) return;
                UltimaLpn = LPNAbierta;
                LPNAbierta = "";
                Preferences.Set("LPNenUsoINGRESO", "");
                BotonNuevaCerrarLPN = "Nueva LPN";
                VerAbrirLPN = true;
                UsaUbica = UbicacionFija == "";
            }
            EnProceso = true;
            var r = await ApiRest.CerrarTarea(IdDocUnif + ";" + Psi.UsuActual);
            EnProceso = false;
            // The view receives CerrarT only when the server has closed the task.
            if (r != null) Enviar("CerrarT");
        }

        public class IngresosDetMensaje : ValueChangedMessage<string>
        {
            public IngresosDetMensaje(string value) : base(value)
            {
            }
        }
    }
}
