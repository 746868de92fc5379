/*
 * Records serial numbers read for a document in two stages. In the header stage the user picks
 * Deposito or Inyeccion, may flag PEDS or third party (with a client searched through the API),
 * types the document number and saves the header, which returns the reading identifier LectCab and
 * the serials already read. In the detail stage an article is looked up, then each serial, typed
 * or from the camera, is added or removed through ControlarNroSerie, with server totals shown and
 * ListaGrabar updated locally. AplicarOpcion keeps the header flags consistent on every option,
 * toggle or stage change, and Limpiar resets to a new header.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;

namespace TorraRex.VistasModelos
{
    public class NroSerieIngresoModelo : MvvmHelpers.BaseViewModel
    {
        /// <summary>
        /// Reading identifier returned by the saved header; null until GrabarCabezal succeeds, and
        /// it prefixes every serial sent.
        /// </summary>
        string LectCab;

        bool proc;
        public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }

        string lblam;
        public string LblAltaModif { get => lblam; set => SetProperty(ref lblam, value); }

        bool vcab, vdet, alta;
        public bool VerCabezal { get => vcab; set => SetProperty(ref vcab, value); }
        public bool VerDetalle { get => vdet; set => SetProperty(ref vdet, value); }
        public bool EsAlta { get => alta; set => SetProperty(ref alta, value); }

        /// <summary>
        /// The option text is sent to the API as it is, and AplicarOpcion compares it with the
        /// literal Deposito.
        /// </summary>
        public ObservableCollection<string> ListaOpcion { get; } = new ObservableCollection<string>() { "Deposito", "Inyeccion" };
        string opc;
        public string ListaOpcionSelectItem { get => opc; set => SetProperty(ref opc, value); }

        /// <summary>
        /// The Usa flags enable header inputs; epeds and eterc hold the PEDS and third-party
        /// toggles.
        /// </summary>
        bool upeds, epeds, uterc, eterc, udoc, ucli, uart;
        public bool UsaPeds { get => upeds; set => SetProperty(ref upeds, value); }
        public bool EncPeds { get => epeds; set => SetProperty(ref epeds, value); }
        public bool UsaDeTerc { get => uterc; set => SetProperty(ref uterc, value); }
        public bool EncDeTerceros { get => eterc; set => SetProperty(ref eterc, value); }
        public bool UsaDoc { get => udoc; set => SetProperty(ref udoc, value); }
        public bool UsaCli { get => ucli; set => SetProperty(ref ucli, value); }
        public bool UsaArt { get => uart; set => SetProperty(ref uart, value); }

        string doc, cli, desc;
        public string Documento { get => doc; set => SetProperty(ref doc, value); }
        public string Cliente { get => cli; set => SetProperty(ref cli, value); }
        public string Descripcion { get => desc; set => SetProperty(ref desc, value); }

        public ObservableCollection<string> ListaCliente { get; } = new ObservableCollection<string>();
        string selcli;
        public string ListaClienteSelectItem { get => selcli; set => SetProperty(ref selcli, value); }

        string art, artl, dart, serie;
        public string Articulo { get => art; set => SetProperty(ref art, value); }
        public string LblArtLeido { get => artl; set => SetProperty(ref artl, value); }
        public string LblDescArt { get => dart; set => SetProperty(ref dart, value); }
        public string NroSerie { get => serie; set => SetProperty(ref serie, value); }

        bool mas, menos;
        public bool EsMas { get => mas; set => SetProperty(ref mas, value); }
        public bool EsMenos { get => menos; set => SetProperty(ref menos, value); }

        int totdoc, totart;
        public int TotDocLect { get => totdoc; set => SetProperty(ref totdoc, value); }
        public int TotArtLect { get => totart; set => SetProperty(ref totart, value); }

        /// <summary>
        /// Serials of the current reading, newest first.
        /// </summary>
        public ObservableCollection<RenvenixLecDet> ListaGrabar { get; } = new ObservableCollection<RenvenixLecDet>();

        public ICommand ListaSelecIndexChagCommand => new Command(AplicarOpcion);
        public ICommand PEDSToggledCmd => new Command(AplicarOpcion);
        public ICommand DeTercerosToggledCmd => new Command(AplicarOpcion);
        public IAsyncRelayCommand DocumentoEnter => new AsyncRelayCommand(BuscarCabezal);
        public IAsyncRelayCommand ClienteEnter => new AsyncRelayCommand(BuscarCliente);
        public IAsyncRelayCommand DescripcionEnter => new AsyncRelayCommand(GrabarCabezal);
        public IAsyncRelayCommand Aceptar_Click => new AsyncRelayCommand(GrabarCabezal);
        public IAsyncRelayCommand ArticuloEnter => new AsyncRelayCommand(BuscarArticulo);
        public IAsyncRelayCommand NroSerieEnter => new AsyncRelayCommand(GrabarNroSerie);
        public ICommand MasMenos_Click => new Command(() => { EsMas = !EsMas; EsMenos = !EsMas; });
        public ICommand Volver_Click => new Command(() => { VerDetalle = false; VerCabezal = true; });
        public IAsyncRelayCommand Terminar_Click => new AsyncRelayCommand(Terminar);

        readonly string OpcionInicial;

        // parametros: la opcion con que se abre (Deposito / Inyeccion); si no es una de ellas, la primera
        public NroSerieIngresoModelo(string parametros)
        {
            // E.g. 'Inyeccion' opens on that option, while any other text, such as '', opens on
            // Deposito.
            OpcionInicial = ListaOpcion.Contains(parametros) ? parametros : ListaOpcion[0];
            Limpiar();
        }

        private void Limpiar()
        {
            // Resets both stages to a new Alta header; with the article label cleared, serials are
            // refused until an article is read again.
            LectCab = null;
            LblAltaModif = "Alta";
            VerCabezal = true; VerDetalle = false; EsAlta = true;
            ListaOpcionSelectItem = OpcionInicial;
            EncPeds = false; EncDeTerceros = false;
            Documento = ""; Cliente = ""; Descripcion = "";
            ListaCliente.Clear(); ListaClienteSelectItem = null;
            Articulo = ""; LblArtLeido = ""; LblDescArt = ""; NroSerie = "";
            EsMas = true; EsMenos = false;
            TotDocLect = 0; TotArtLect = 0;
            ListaGrabar.Clear();
            AplicarOpcion();
        }

        // Deposito admite PEDS o De Terceros (uno u otro); Inyeccion solo De Terceros; el cliente es el tercero
        private void AplicarOpcion()
        {
            // Rules run in order: PEDS is dropped outside Deposito, PEDS turns third party off,
            // and inputs are editable only while EsAlta; e.g. Deposito with both toggles on keeps
            // PEDS only.
            if (ListaOpcionSelectItem != "Deposito") EncPeds = false;
            if (EncPeds) EncDeTerceros = false;
            UsaPeds = EsAlta && ListaOpcionSelectItem == "Deposito";
            UsaDeTerc = EsAlta && !EncPeds;
            UsaDoc = EsAlta;
            UsaCli = EsAlta && EncDeTerceros;
            // Turning third party off also drops any client search, since the saved client is then
            // always 0.
            if (!EncDeTerceros) { Cliente = ""; ListaCliente.Clear(); ListaClienteSelectItem = null; }
        }

        private async Task BuscarCabezal()
        {
            // Only a positive whole number is accepted; '0', '-4' or 'A1' clear the field.
            if (!int.TryParse(Documento, out int nro) || nro <= 0)
            {
                await Pta.MensajeAsync("Documento No Valido");
                Documento = "";
                return;
            }
            EnProceso = true;
            var r = await ApiRest.ExisteSlxLectCab(Psi.IdEmpresa + ";" + ListaOpcionSelectItem + ";" + nro);
            EnProceso = false;
            if (r == null) return;
            var c = r.First();
            // A LectCab of '0' is shown as Alta; any other value as Modificacion, with the stored
            // description loaded.
            LblAltaModif = c.LectCab == "0" ? "Alta" : "Modificacion";
            if (c.LectCab != "0") Descripcion = c.Descripcion;
        }

        private async Task BuscarCliente()
        {
            EnProceso = true;
            // A null Cliente is searched as ''; each result is listed as 'id - name' and the first
            // is selected.
            var r = await ApiRest.ConsClienteSisCorp(Cliente ?? "");
            EnProceso = false;
            ListaCliente.Clear();
            ListaClienteSelectItem = null;
            if (r == null) return;
            foreach (var c in r) ListaCliente.Add(c.IdEmp + " - " + c.NomEmp);
            ListaClienteSelectItem = ListaCliente.FirstOrDefault();
        }

        private async Task GrabarCabezal()
        {
            if (!int.TryParse(Documento, out int nro) || nro <= 0)
            {
                await Pta.MensajeAsync("Debe Ingresar el Documento");
                return;
            }
            if (EncDeTerceros && ListaClienteSelectItem == null)
            {
                await Pta.MensajeAsync("Debe Seleccionar el Cliente");
                return;
            }
            // The client id is the text before ' - ', e.g. '120 - Name' gives 120; without third
            // party it is 0.
            string idcli = EncDeTerceros ? ListaClienteSelectItem.Split(" - ")[0] : "0";
            EnProceso = true;
            // Order: company, warehouse, option, number, PEDS, third party, client, user,
            // description; booleans go as True or False, and semicolons in the description become
            // commas so they don't split the fields.
            var r = await ApiRest.GrabarSlxLectCab(Psi.IdEmpresa + ";" + Psi.IdDeposito + ";" + ListaOpcionSelectItem + ";" + nro + ";" + EncPeds + ";" +
                                                   EncDeTerceros + ";" + idcli + ";" + Psi.UsuActual + ";" + (Descripcion ?? "").Replace(";", ","));
            EnProceso = false;
            if (r == null) return;
            LectCab = r.First().LectCab;
            ListaGrabar.Clear();
            // Rows with Articulo '-1' are left out; the others load as serials already read and
            // give TotDocLect.
            foreach (var d in r.Where(d => d.Articulo != "-1")) ListaGrabar.Add(d);
            TotDocLect = ListaGrabar.Count;
            TotArtLect = ListaGrabar.Count(d => d.Articulo == LblArtLeido);
            // Leaving Alta and reapplying the option locks the header inputs before the detail
            // stage is shown.
            EsAlta = false;
            AplicarOpcion();
            LblAltaModif = "Lectura " + LectCab;
            UsaArt = true;
            VerCabezal = false;
            VerDetalle = true;
        }

        private async Task BuscarArticulo()
        {
            if (string.IsNullOrWhiteSpace(Articulo))
            {
                await Pta.MensajeAsync("Debe Ingresar el Articulo");
                return;
            }
            EnProceso = true;
            var r = await ApiRest.ConsArticulo(Psi.IdEmpresa, Articulo.Trim().ToUpper(), "N");
            EnProceso = false;
            // A null reply clears both labels and the field; on success the field takes the code
            // the API returns and TotArtLect counts that article in the local list.
            LblArtLeido = r?.First().Art ?? "";
            LblDescArt = r?.First().Des ?? "";
            Articulo = LblArtLeido;
            TotArtLect = ListaGrabar.Count(d => d.Articulo == LblArtLeido);
        }

        private async Task GrabarNroSerie()
        {
            if (string.IsNullOrEmpty(LblArtLeido))
            {
                await Pta.MensajeAsync("Debe Ingresar el Articulo");
                NroSerie = "";
                return;
            }
            // The entry is cleared before the call, so the next scan starts empty even when the
            // call fails.
            string s = (NroSerie ?? "").Trim().ToUpper();
            NroSerie = "";
            if (s == "") return;
            EnProceso = true;
            // EsMas goes as True to add and False to remove; the totals come from the server, not
            // from ListaGrabar.
            var r = await ApiRest.ControlarNroSerie(LectCab + ";" + LblArtLeido + ";" + s + ";" + EsMas);
            EnProceso = false;
            if (r == null) return;
            TotDocLect = r.First().TotDoc;
            TotArtLect = r.First().TotArt;
            // Adding puts the serial on top; removing deletes every local row with that serial,
            // whatever its article, and ToList copies the matches first so the collection is not
            // changed while it is enumerated.
            if (EsMas) ListaGrabar.Insert(0, new RenvenixLecDet() { Articulo = LblArtLeido, NroSerie = s, LectCab = LectCab });
            else foreach (var d in ListaGrabar.Where(d => d.NroSerie == s).ToList()) ListaGrabar.Remove(d);
        }

        // lectura de la camara (MyCamBarcodeScanner.Result)
        public async Task SearchResultFoundAsync(string texto)
        {
            // Camera reads are ignored outside the detail stage and follow the same path as a
            // typed serial.
            if (!VerDetalle || string.IsNullOrWhiteSpace(texto)) return;
            NroSerie = texto;
            await GrabarNroSerie();
        }

        private async Task Terminar()
        {
            // Only a confirmed finish resets to a new header; no API call is made.
            if (await Pta.Pregunta("Desea Finalizar la Lectura " + LectCab + "?")) Limpiar();
        }
    }
}
