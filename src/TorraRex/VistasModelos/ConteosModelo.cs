/*
 * Drives a count-capture screen step by step: location, then article, then, if enabled, quantity,
 * expiry date and lot. Each Enter validates its field and moves focus by sending a ConteosMensaje
 * with a one-letter code (U, A, C, F, L). The location is checked through the API and kept in
 * ubicok, and an article is accepted only while the location field still matches that value.
 * Grabar packs the reading into a semicolon-separated string, sends it through the overridable
 * GrabarLectura, shows the returned totals and returns to the article step. UsaLect and
 * Psi.UsaVencLote decide which optional steps are asked.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;

namespace TorraRex.VistasModelos
{
    public class ConteosModelo : MvvmHelpers.BaseViewModel
    {
        /// <summary>
        /// Document the count belongs to; it leads every saved reading.
        /// </summary>
        protected readonly int IdDocUnif;
        /// <summary>
        /// Last location accepted by the API, trimmed and uppercased; empty means no location is
        /// validated.
        /// </summary>
        string ubicok = "";
        /// <summary>
        /// Expiry parsed from Vencimiento, kept apart so LeerLote and Grabar can tell whether a
        /// valid date was entered.
        /// </summary>
        DateTime? venc;

        bool proc;
        public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }

        string tar;
        public string LblTarea { get => tar; set => SetProperty(ref tar, value); }

        string ubic;
        public string Ubicacion { get => ubic; set => SetProperty(ref ubic, value); }

        string art;
        public string Articulo { get => art; set => SetProperty(ref art, value); }

        string lect;
        public string Lectura { get => lect; set => SetProperty(ref lect, value); }

        bool usal;
        public bool UsaLect { get => usal; set => SetProperty(ref usal, value); }

        bool esmas = true;
        public bool EsMas { get => esmas; set => SetProperty(ref esmas, value); }

        bool esmenos;
        public bool EsMenos { get => esmenos; set => SetProperty(ref esmenos, value); }

        /// <summary>
        /// Expiry is shown and asked when Psi.UsaVencLote is above zero; the lot is asked only when
        /// it equals 2.
        /// </summary>
        bool vervl = Psi.UsaVencLote > 0;
        public bool VerVencLote { get => vervl; set => SetProperty(ref vervl, value); }

        string vto;
        public string Vencimiento { get => vto; set => SetProperty(ref vto, value); }

        bool usav = Psi.UsaVencLote > 0;
        public bool UsaVenc { get => usav; set => SetProperty(ref usav, value); }

        string lote;
        public string Lote { get => lote; set => SetProperty(ref lote, value); }

        bool usalo = Psi.UsaVencLote == 2;
        public bool UsaLote { get => usalo; set => SetProperty(ref usalo, value); }

        string lart;
        public string LblArticulo { get => lart; set => SetProperty(ref lart, value); }

        string ldes;
        public string LblDescArt { get => ldes; set => SetProperty(ref ldes, value); }

        string llec;
        public string LblLectura { get => llec; set => SetProperty(ref llec, value); }

        public IAsyncRelayCommand UbicacionEnter => new AsyncRelayCommand(ValidarUbicacion);
        public IAsyncRelayCommand ArticuloEnter => new AsyncRelayCommand(LeerArticulo);
        public IAsyncRelayCommand LecturaEnter => new AsyncRelayCommand(LeerCantidad);
        public IAsyncRelayCommand VencimEnter => new AsyncRelayCommand(LeerVencimiento);
        public IAsyncRelayCommand LoteEnter => new AsyncRelayCommand(LeerLote);
        public ICommand MasMenos_Click => new Command(CambiarSigno);

        public ConteosModelo(int idDocUnif)
        {
            IdDocUnif = idDocUnif;
        }

        private async Task ValidarUbicacion()
        {
            // The previous location is forgotten before checking, so an empty or rejected entry
            // leaves no location accepted.
            ubicok = "";
            if (string.IsNullOrWhiteSpace(Ubicacion)) return;
            Ubicacion = Ubicacion.Trim().ToUpper();
            EnProceso = true;
            var ubicdep = await ApiRest.ConsUbicacionDep(Psi.IdDeposito, Ubicacion, true);
            EnProceso = false;
            if (ubicdep == null)
            {
                Ubicacion = "";
                Foco("U");
                return;
            }
            ubicok = Ubicacion;
            Foco("A");
        }

        private async Task LeerArticulo()
        {
            if (string.IsNullOrWhiteSpace(Articulo)) return;
            // Comparing with the current text catches a location edited after validation; e.g.
            // validating A01 and then typing A02 without Enter sends the user back to the
            // location.
            if (ubicok == "" || ubicok != Ubicacion?.Trim().ToUpper())
            {
                await Pta.MensajeAsync("Ingrese la Ubicacion");
                Foco("U");
                return;
            }
            // With UsaLect the quantity is typed (focus C); otherwise the count goes on with
            // whatever Lectura holds.
            if (UsaLect) Foco("C");
            else await Seguir();
        }

        private async Task LeerCantidad()
        {
            if (string.IsNullOrWhiteSpace(Articulo)) { Foco("A"); return; }
            // A zero quantity is rejected; with EsMenos on, a typed 5 counts as -5.
            if (Cantidad() == 0)
            {
                await Pta.MensajeAsync("Cantidad no Valida");
                Lectura = "";
                Foco("C");
                return;
            }
            await Seguir();
        }

        private async Task LeerVencimiento()
        {
            venc = null;
            if (!await Sistema.ValidarFecha(Vencimiento?.Trim()))
            {
                Vencimiento = "";
                Foco("F");
                return;
            }
            // Dashes become slashes before parsing, so day-month-year text written with either
            // separator parses alike once ValidarFecha has accepted it.
            venc = DateTime.Parse(Vencimiento.Trim().Replace("-", "/"));
            if (UsaLote) Foco("L");
            else await Grabar();
        }

        private async Task LeerLote()
        {
            if (string.IsNullOrWhiteSpace(Lote))
            {
                await Pta.MensajeAsync("Ingrese el Lote");
                Foco("L");
                return;
            }
            // A lot without a valid expiry sends the user back to the date field.
            if (venc == null) { Foco("F"); return; }
            await Grabar();
        }

        private void CambiarSigno()
        {
            // EsMenos always ends as the opposite of EsMas; when the quantity is not typed,
            // Lectura is set to 1 or -1 so each article scan adds or removes one unit.
            EsMas = !EsMas;
            EsMenos = !EsMas;
            if (!UsaLect) Lectura = EsMas ? "1" : "-1";
        }

        private int Cantidad()
        {
            int c = Fto.CTInt(Lectura?.Trim());
            // The toggle sets the sign, not the text: with EsMas a typed -3 stays -3, while with
            // EsMenos both 3 and -3 become -3.
            return EsMenos ? -Math.Abs(c) : c;
        }

        private async Task Seguir()
        {
            if (UsaVenc) Foco("F");
            else await Grabar();
        }

        /// <summary>
        /// Fields follow the layout comment and the IdLPN slot is always empty; e.g. document 15,
        /// location A01, article X9, quantity -1, no expiry or lot and user 7 give
        /// '15;A01;X9;-1;;;;7'.
        /// </summary>
        private async Task Grabar()
        {
            // IdDocUnif;IdUbicacion;IdArticulo;Cantidad;Vencimiento;Lote;IdLPN;IdUsuario
            string param = IdDocUnif + ";" + ubicok + ";" + Articulo.Trim().ToUpper() + ";" + Cantidad() + ";" +
                           (UsaVenc && venc != null ? venc.Value.ToString("dd-MM-yyyy") : "") + ";" + (UsaLote ? Lote.Trim().ToUpper() : "") + ";;" + Psi.UsuActual;
            EnProceso = true;
            var resp = await GrabarLectura(param);
            EnProceso = false;
            // Only the first returned row is shown: article, description and accumulated readings.
            if (resp != null)
            {
                var r = resp.First();
                LblArticulo = r.Art;
                LblDescArt = r.Des;
                LblLectura = r.Lecturas.ToString();
            }
            // Fields are cleared whatever the reply, so a failed save also returns to the article
            // step; Lectura is kept when it is not typed, so the next scan reuses the same sign.
            Articulo = "";
            if (UsaLect) Lectura = "";
            Vencimiento = "";
            Lote = "";
            venc = null;
            Foco("A");
        }

        /// <summary>
        /// Derived classes can override this to save readings elsewhere; the base sends them to the
        /// count endpoint.
        /// </summary>
        protected virtual Task<IEnumerable<DatosArtic>> GrabarLectura(string param) => ApiRest.GrabarLecturaConteo(param);

        /// <summary>
        /// Any recipient registered for ConteosMensaje on the default messenger gets the one-letter
        /// code of the field to focus.
        /// </summary>
        protected virtual void Foco(string control) => WeakReferenceMessenger.Default.Send(new ConteosMensaje(control));

        public class ConteosMensaje : ValueChangedMessage<string>
        {
            public ConteosMensaje(string value) : base(value)
            {
            }
        }
    }
}
