/*
 * Drives a list screen that fetches rows through ApiRest and shows them as ListaGenerica rows,
 * with a header row at index 0. TipoListado picks one of three paths: "V" (verification), "A"
 * (article detail), or any other value, including "E", which lists pending and read quantities by
 * location. CargoAlInicioLst starts the flow: Iniciar sets column visibility from VerCampos and
 * either loads a first list or builds the filter options with ArmarFiltro. CargarLista reloads
 * ListaDatos whenever SeleccionarListado maps a chosen filter to its Id. Tapping a row runs
 * SeleccionarDatos, which in "E" mode stores the row in Preferences before messaging listeners to
 * close.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using MvvmHelpers;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;

namespace TorraRex.VistasModelos
{

    public class ListadeDatosModelo : BaseViewModel
    {
        /// <summary>
        /// Set once by the constructor. Together these pick the path, feed the request strings, and
        /// (IdUbicacion) supply the location used only by filter Id 6.
        /// </summary>
        readonly string Lpn;
        readonly int IdDocUnif;
        readonly string VerCampos;
        readonly string TipoListado;
        readonly string UbicZona;
        readonly bool ConZonas;
        readonly string IdUbicacion;

        private bool c2;
        private bool c3;
        private bool c4;
        private bool c5;
        private bool c6;
        private bool c7;
        /// <summary>
        /// Public field backing ListaDatosSelectItem; writing it directly raises no change
        /// notification.
        /// </summary>
        public ListaGenerica SelItem;
        private string titl;
        private bool proc = false;
        public string SelItemListar;
        /// <summary>
        /// Holds the Id of the chosen TitListado entry, not its position in ListaListado;
        /// CargarLista and SeleccionarDatos branch on this value.
        /// </summary>
        public int SelItemValor;
        /// <summary>
        /// Id/description pairs rebuilt by ArmarFiltro. ListaListado holds only the descriptions in
        /// the same order, so a picked description is mapped back to its Id by matching Desc.
        /// </summary>
        public List<RespGenerica> TitListado { get; set; }
        private bool verd = false;

        public ListadeDatosModelo(int idDocUnif, string lpn, string verCampos, string tipo, string ubiczona, bool conzonas, string ubicacion)
        {
            Lpn = lpn;
            IdDocUnif = idDocUnif;
            VerCampos = verCampos;
            TipoListado = tipo;
            UbicZona = ubiczona;
            ConZonas = conzonas;
            IdUbicacion = ubicacion;
        }

        /// <summary>
        /// Every load puts a header row at index 0, with data rows following from index 1.
        /// </summary>
        public ObservableCollection<ListaGenerica> Datos { get; private set; }
        public ObservableCollection<ListaGenerica> ListaDatos
        {
            get => Datos;
            set
            {
                Datos = value;
                base.OnPropertyChanged(nameof(ListaDatos));
            }
        }
        public ListaGenerica ListaDatosSelectItem
        {
            get => SelItem;
            set
            {
                SelItem = value;
                base.OnPropertyChanged(nameof(ListaDatosSelectItem));
            }
        }

        public ObservableCollection<string> Listado { get; private set; }
        public ObservableCollection<string> ListaListado
        {
            get => Listado;
            set
            {
                Listado = value;
                base.OnPropertyChanged(nameof(ListaListado));
            }
        }
        public string ListaListadoSelectItem
        {
            get => SelItemListar;
            set
            {
                SelItemListar = value;
                base.OnPropertyChanged(nameof(ListaListadoSelectItem));
            }
        }
        public int ListaListadoSelectItemValor
        {
            get => SelItemValor;
            set
            {
                SelItemValor = value;
                base.OnPropertyChanged(nameof(ListaListadoSelectItemValor));
            }
        }


        /// <summary>
        /// VerCampo2 to VerCampo7 tell the view which columns to show. Iniciar sets them from
        /// VerCampos, and CargarLista switches 5 and 6 on or off as the vencimiento/lote columns
        /// come and go.
        /// </summary>
        public bool VerCampo2
        {
            get => c2;
            set => SetProperty(ref c2, value);
        }
        public bool VerCampo3
        {
            get => c3;
            set => SetProperty(ref c3, value);
        }
        public bool VerCampo4
        {
            get => c4;
            set => SetProperty(ref c4, value);
        }
        public bool VerCampo5
        {
            get => c5;
            set => SetProperty(ref c5, value);
        }
        public bool VerCampo6
        {
            get => c6;
            set => SetProperty(ref c6, value);
        }
        public bool VerCampo7
        {
            get => c7;
            set => SetProperty(ref c7, value);
        }
        public string TitLista
        {
            get => titl;
            set => SetProperty(ref titl, value);
        }
        /// <summary>
        /// Busy flag, raised around each ApiRest call and again while rows are inserted.
        /// </summary>
        public bool EnProceso
        {
            get => proc;
            set => SetProperty(ref proc, value);
        }
        /// <summary>
        /// Shows the filter picker. ArmarFiltro turns it on; the "V" and "A" loads turn it off
        /// before fetching.
        /// </summary>
        public bool VerListaListado
        {
            get => verd;
            set => SetProperty(ref verd, value);
        }

        public ICommand SelecListaDatosCmd => new Command(SeleccionarDatos);
        public ICommand ListadoSelecIndexChagCommand => new Command(SeleccionarListado);
        /// <summary>
        /// Entry point for the screen: nothing is loaded or shown until this command runs Iniciar.
        /// </summary>
        public IAsyncRelayCommand CargoAlInicioLst => new AsyncRelayCommand(CargoAlInicio);

        private async Task CargoAlInicio()
        {
            await Task.Delay(500);
            await Iniciar();
        }

        /// <summary>
        /// Ignores taps when nothing is selected. In "E" mode it writes the row to the
        /// DatosSelLISTADEDATOSEGR preference first, so the EgresosMensaje receiver can read it
        /// after the "Salir" message closes this list.
        /// </summary>
        private void SeleccionarDatos()
        {
            if (ListaDatosSelectItem != null)
            {
                if (TipoListado == "E")
                {
                    bool xvenc = Psi.UsaVencLote != 0 && (ListaListadoSelectItemValor == 1 || ListaListadoSelectItemValor == 4);
                    if (VerCampo5 && xvenc)
                    {
                        // In vencimiento mode the row holds Ubicacion;Articulo;Vencimiento;Lote,
                        // so four fields are stored. Otherwise only Ubicacion;Articulo are stored.
                        Preferences.Set("DatosSelLISTADEDATOSEGR",  ListaDatosSelectItem.Campo1 + ";" + ListaDatosSelectItem.Campo2 + ";" + ListaDatosSelectItem.Campo3 + ";" + 
                                                                ListaDatosSelectItem.Campo4);
                    }
                    else Preferences.Set("DatosSelLISTADEDATOSEGR",  ListaDatosSelectItem.Campo1 + ";" + ListaDatosSelectItem.Campo2);
                }
                
                WeakReferenceMessenger.Default.Send(new ListadeDatosMensaje("Salir"));
                if (TipoListado == "E") WeakReferenceMessenger.Default.Send(new EgresosModelo.EgresosMensaje("SelecReg"));
            }
        }

        /// <summary>
        /// Turns the picked description into its TitListado Id and reloads. An unmatched
        /// description leaves both the Id and the list unchanged.
        /// </summary>
        private async void SeleccionarListado()
        {
            if (ListaListadoSelectItem != null)
            {
                RespGenerica genselect = TitListado.Where(A => A.Desc == ListaListadoSelectItem).FirstOrDefault();
                if (genselect != null)
                {
                    ListaListadoSelectItemValor = genselect.Id;
                    await CargarLista();
                }
            }
        }

        /// <summary>
        /// Runs once at start. "V" and "A" load their list at once and send "Salir" if nothing
        /// comes back; every other type only builds filters and loads through CargarLista.
        /// </summary>
        private async Task Iniciar()
        {
            // Cleared first, so leaving without picking a row leaves no earlier selection behind
            // for the egress screen.
            if (TipoListado == "E") Preferences.Set("DatosSelLISTADEDATOSEGR", "");

            // VerCampos must have at least five ';'-separated parts, where "1" means visible. A
            // sixth part is optional and drives VerCampo7. Example: "1;0;1;0;0" shows columns 2
            // and 4.
            string[] p = VerCampos.Split(";");
            VerCampo2 = p[0] == "1";
            VerCampo3 = p[1] == "1";
            VerCampo4 = p[2] == "1";
            VerCampo5 = p[3] == "1";
            VerCampo6 = p[4] == "1";
            VerCampo7 = p.Length > 5 && p[5] == "1";


            if (TipoListado == "V")
            {
                TitLista = "Detalle de Verificacion";
                VerListaListado = false;

                IEnumerable<ColTareaLPNEgr> consl;
                EnProceso = true;
                // With an Lpn, only that LPN's verified counts are requested. Without one, the
                // whole document is checked for the current company and store. Both requests end
                // with 100.
                if (Lpn != null && Lpn != "") consl = await ApiRest.ConsColTareaLPNEgr(IdDocUnif.ToString() + ";" + Lpn + ";true;100");
                else consl = await ApiRest.ControlarVerificacion(IdDocUnif.ToString() + ";" + Psi.IdEmpresa.ToString() + ";" + Psi.IdTienda.ToString() + ";" + Psi.LargoBase.ToString() + ";;false;true;true;true;true;100");
                EnProceso = false;
                if (consl != null && consl.Any())
                {
                    // The old " (100)" suffix is removed before the check so reloads don't stack
                    // it. The suffix is added only when exactly 100 rows return, matching the 100
                    // sent in the request.
                    TitLista = TitLista.Replace(" (100)", "");
                    if (consl.Count() == 100) TitLista += " (100)";

                    if (ListaDatos == null) ListaDatos = new ObservableCollection<ListaGenerica>();
                    else ListaDatos.Clear();

                    ListaGenerica framedat;
                    // Per-LPN results show a single Verificado column; the whole-document view
                    // adds article, reading and difference.
                    if (Lpn != null && Lpn != "") framedat = new ListaGenerica() { Campo1 = "Verificado" };
                    else framedat = new ListaGenerica() { Campo1 = "Articulo", Campo2 = "Lectura", Campo3 = "Verificado", Campo4 = "Diferencia" };
                    ListaDatos.Insert(0, framedat);

                    EnProceso = true;
                    ListaGenerica dat;
                    int a = 1;
                    foreach (var l in consl)
                    {
                        // Diferencia is Lectura minus Verificado; for example, 10 read and 7
                        // verified gives 3.
                        if (Lpn != null && Lpn != "") dat = new ListaGenerica() { Campo1 = l.Verificado.ToString() };
                        else dat = new ListaGenerica() { Campo1 = l.IdArticulo, Campo2 = l.Lectura.ToString(), Campo3 = l.Verificado.ToString(), Campo4 = (l.Lectura - l.Verificado).ToString() };

                        ListaDatos.Insert(a, dat);
                        a++;
                    }
                    EnProceso = false;

                    // The filter picker is offered only for the whole-document view. The initial
                    // request sends the same two trailing true flags that CargarLista sends for Id
                    // 0, so preselecting the first option matches the rows already shown without
                    // reloading.
                    if (Lpn == null || Lpn == "")
                    {
                        ArmarFiltro(false);
                        ListaListadoSelectItem = ListaListado.FirstOrDefault();

                        RespGenerica genselect = TitListado.Where(A => A.Desc == ListaListadoSelectItem).FirstOrDefault();
                        if (genselect != null)
                        {
                            ListaListadoSelectItemValor = genselect.Id;
                        }
                    }
                }
                else
                {
                    // An empty or failed first load closes the list through the same "Salir"
                    // message used after a selection.
                    WeakReferenceMessenger.Default.Send(new ListadeDatosMensaje("Salir"));
                }
            }
            else if (TipoListado == "A")
            {
                TitLista = "Detalle de Articulos";
                VerListaListado = false;
                IEnumerable<ColTareaDet> consc;
                EnProceso = true;
                // Lpn is placed inside single quotes in the filter text, so any quote in it is
                // doubled first.
                if (Lpn != null && Lpn != "") consc = await ApiRest.ConsDetalleTarea("IdDocUnif = " + IdDocUnif.ToString() + " And IdLpn = '" + Lpn.Replace("'", "''") + "';false;0;;0;false;false;false;100", "");
                else consc = await ApiRest.ConsDetalleTarea("IdDocUnif = " + IdDocUnif.ToString() + ";true;0;;0;false;false;false;100", "");
                EnProceso = false;
                if (consc != null && consc.Any())
                {
                    TitLista = TitLista.Replace(" (100)", "");
                    if (consc.Count() == 100) TitLista += " (100)";

                    if (ListaDatos == null) ListaDatos = new ObservableCollection<ListaGenerica>();
                    else ListaDatos.Clear();

                    ListaGenerica framedat = new ListaGenerica() { Campo1 = "Articulo" };
                    // Column layout shifts left when Cantidad is hidden. With VerCampo2 on, it is
                    // Articulo, Cantidad, Lectura and Diferencia; with it off, it is Articulo,
                    // Lectura and Diferencia. Diferencia appears only when Lpn is exactly "" and
                    // VerCampo4 is on.
                    if(VerCampo2)
                    {
                        framedat.Campo2 = "Cantidad";
                        framedat.Campo3 = "Lectura";
                        if (Lpn == "" && VerCampo4) framedat.Campo4 = "Diferencia";
                    }
                    else
                    {
                        framedat.Campo2 = "Lectura";
                        if (Lpn == "" && VerCampo4) framedat.Campo3 = "Diferencia";
                    }
                    ListaDatos.Insert(0, framedat);

                    EnProceso = true;
                    ListaGenerica dat; int a = 1;
                    foreach (var c in consc)
                    {
                        dat = new ListaGenerica() { Campo1 = c.IdArticulo };

                        if (VerCampo2)
                        {
                            dat.Campo2 = c.Cantidad.ToString();
                            if (VerCampo3) dat.Campo3 = c.Lectura.ToString();
                            if (Lpn == "" && VerCampo4) dat.Campo4 = c.Diferencia.ToString();
                        }
                        else
                        {
                            if (VerCampo3) dat.Campo2 = c.Lectura.ToString();
                            if (Lpn == "" && VerCampo4) dat.Campo3 = c.Diferencia.ToString();
                        }

                        ListaDatos.Insert(a, dat);
                        a++;
                    }
                    EnProceso = false;

                    // With Cantidad hidden, Lectura was written into Campo2, so column 2 is
                    // switched on to show it.
                    if (!VerCampo2 && VerCampo3) VerCampo2 = true;
                }
                else
                {
                    WeakReferenceMessenger.Default.Send(new ListadeDatosMensaje("Salir"));
                }
            }
            else
            {
                ArmarFiltro(true);

                // Id 6 exists only when UsaVencLote is on and the type is "E". It is then the
                // seventh entry, so index 6 selects "Dif. Ubic. Actual"; otherwise the first
                // option is used.
                RespGenerica genselect = TitListado.Where(A => A.Id == 6).FirstOrDefault();
                if (genselect != null)
                {
                    if (genselect.Id == 6) ListaListadoSelectItem = ListaListado[6];
                    else ListaListadoSelectItem = ListaListado.FirstOrDefault();
                }
                else ListaListadoSelectItem = ListaListado.FirstOrDefault();

                // Resolves the chosen option to its Id before the first load, since CargarLista
                // reads only ListaListadoSelectItemValor.
                genselect = TitListado.Where(A => A.Desc == ListaListadoSelectItem).FirstOrDefault();
                if (genselect != null)
                {
                    ListaListadoSelectItemValor = genselect.Id;
                    await CargarLista();
                }
            }
        }

        /// <summary>
        /// Rebuilds both filter lists, and in every branch each Id equals its position. With
        /// vencimiento there are six options (Ids 0–5), plus Id 6 for "E". Otherwise there are four
        /// (Ids 0–3), plus "Por LPN" as Id 4 for "V".
        /// </summary>
        private void ArmarFiltro(bool UsaVenc)
        {
            TitLista = "Seleccione Opcion";
            VerListaListado = true;

            if (ListaListado == null) ListaListado = new ObservableCollection<string>();
            else ListaListado.Clear();

            if (Psi.UsaVencLote != 0 && UsaVenc)
            {
                TitListado = new List<RespGenerica>()
                {
                    new RespGenerica() {Id = 0,Desc="Diferencias Cod Base"}, new RespGenerica() {Id = 1,Desc="Diferencias Vencimiento"}, new RespGenerica() {Id = 2,Desc="Diferencias"},
                    new RespGenerica() {Id = 3,Desc="Todos Cod Base"}, new RespGenerica() {Id = 4,Desc="Todos Vencimiento"}, new RespGenerica() {Id = 5,Desc="Todos"}
                };
                if(TipoListado == "E") TitListado.Add(new RespGenerica() { Id = 6, Desc = "Dif. Ubic. Actual" });
            }
            else
            {
                TitListado = new List<RespGenerica>()
                {
                    new RespGenerica() {Id = 0,Desc="Diferencias Cod Base"}, new RespGenerica() {Id = 1,Desc="Diferencias"},
                    new RespGenerica() {Id = 2,Desc="Todos Cod Base"}, new RespGenerica() {Id = 3,Desc="Todos"}
                };
                if (TipoListado == "V") TitListado.Add(new RespGenerica() { Id = 4, Desc = "Por LPN" });
            }
            foreach (var g in TitListado) ListaListado.Add(g.Desc);
        }

        /// <summary>
        /// Loads rows for the current filter Id. "V" without an Lpn uses its own two queries and
        /// returns early; every other case uses the location query at the end. An empty result
        /// clears the list instead of closing the screen.
        /// </summary>
        private async Task CargarLista()
        {
            if(TipoListado == "V")
            {
                if(Lpn == null || Lpn == "")
                {
                    bool llpn = ListaListadoSelectItemValor == 4;
                    bool soloctosb = ListaListadoSelectItemValor == 0 || ListaListadoSelectItemValor == 1;
                    bool soloctosc = ListaListadoSelectItemValor == 0 || ListaListadoSelectItemValor == 2;

                    if (llpn)
                    {
                        IEnumerable<ColTareaLPNEgr> consl;
                        EnProceso = true;
                        // Lpn is empty on this path, so the second field is blank, and false
                        // replaces the true that Iniciar sends.
                        consl = await ApiRest.ConsColTareaLPNEgr(IdDocUnif.ToString() + ";" + Lpn + ";false;100");
                        EnProceso = false;
                        if (consl != null && consl.Any())
                        {
                            TitLista = TitLista.Replace(" (100)", "");
                            if (consl.Count() == 100) TitLista += " (100)";

                            if (ListaDatos == null) ListaDatos = new ObservableCollection<ListaGenerica>();
                            else ListaDatos.Clear();

                            ListaGenerica framedat = new ListaGenerica() { Campo1 = "Lpn", Campo2 = "Articulo", Campo3 = "Verificado" };
                            ListaDatos.Insert(0, framedat);

                            EnProceso = true;
                            ListaGenerica dat;
                            int a = 1;
                            foreach (var l in consl)
                            {
                                // Drops the first 11 characters of IdLPN behind a "..." prefix,
                                // and marks LPNs whose EstadoLPN is 1 with " (*)".
                                dat = new ListaGenerica() { Campo1 = "..." + l.IdLPN.Substring(11) + (l.EstadoLPN == 1 ? " (*)" : ""), Campo2 = l.IdArticulo, Campo3 = l.Verificado.ToString() };

                                ListaDatos.Insert(a, dat);
                                a++;
                            }
                            EnProceso = false;
                        }
                        else
                        {
                            if (ListaDatos == null) ListaDatos = new ObservableCollection<ListaGenerica>();
                            else ListaDatos.Clear();
                        }
                    }
                    else
                    {
                        IEnumerable<ColTareaLPNEgr> consv;
                        EnProceso = true;
                        // The two flags are written with bool.ToString, as "True" or "False", in
                        // the positions Iniciar fills with true.
                        consv = await ApiRest.ControlarVerificacion(IdDocUnif.ToString() + ";" + Psi.IdEmpresa.ToString() + ";" + Psi.IdTienda.ToString() + ";" + Psi.LargoBase.ToString() + ";;false;true;true;" + soloctosb + ";" + soloctosc + ";100");
                        EnProceso = false;
                        if (consv != null && consv.Any())
                        {
                            TitLista = TitLista.Replace(" (100)", "");
                            if (consv.Count() == 100) TitLista += " (100)";

                            if (ListaDatos == null) ListaDatos = new ObservableCollection<ListaGenerica>();
                            else ListaDatos.Clear();

                            ListaGenerica framedat = new ListaGenerica() { Campo1 = "Articulo", Campo2 = "Lectura", Campo3 = "Verificado", Campo4 = "Diferencia" };
                            ListaDatos.Insert(0, framedat);

                            EnProceso = true;
                            ListaGenerica dat;
                            int a = 1;
                            foreach (var v in consv)
                            {
                                dat = new ListaGenerica() { Campo1 = v.IdArticulo, Campo2 = v.Lectura.ToString(), Campo3 = v.Verificado.ToString(), Campo4 = (v.Lectura - v.Verificado).ToString() };

                                ListaDatos.Insert(a, dat);
                                a++;
                            }
                            EnProceso = false;
                        }
                        else
                        {
                            if (ListaDatos == null) ListaDatos = new ObservableCollection<ListaGenerica>();
                            else ListaDatos.Clear();
                        }
                    }
                    // Stops here so the location query below runs only for non-"V" types or a "V"
                    // list that has an Lpn.
                    return;
                }
            }
            // Only "Dif. Ubic. Actual" (Id 6) limits the query to IdUbicacion; every other filter
            // passes an empty location.
            string ubica = ListaListadoSelectItemValor == 6 ? IdUbicacion : "";

            // Example with UsaVencLote on: Id 0 gives tbase true, tdif true and xvenc false; Id 1
            // gives tbase true, tdif false and xvenc true; Id 5 gives all false. With it off, Id 2
            // gives tdif true and tbase false.
            bool tbase = ListaListadoSelectItemValor == 6 || ListaListadoSelectItemValor == 0 || ListaListadoSelectItemValor == 1 || (Psi.UsaVencLote != 0 && ListaListadoSelectItemValor == 2);
            bool tdif = Psi.UsaVencLote != 0 ? (ListaListadoSelectItemValor == 0 || ListaListadoSelectItemValor == 3) : (ListaListadoSelectItemValor == 0 || ListaListadoSelectItemValor == 2);
            bool xvenc = Psi.UsaVencLote != 0 && (ListaListadoSelectItemValor == 1 || ListaListadoSelectItemValor == 4);
            IEnumerable<ColTareaDet> consctotal;
            EnProceso = true;
            // Request fields in order: an empty first field, tbase, IdDocUnif, UbicZona,
            // LargoBase, tdif, xvenc, ConZonas and the limit 100. Each bool is written as "True"
            // or "False".
            consctotal = await ApiRest.ConsDetalleTarea(";" + tbase.ToString() + ";" + IdDocUnif.ToString() + ";" + UbicZona + ";" + Psi.LargoBase.ToString() + ";" + tdif.ToString() + ";" + xvenc.ToString() + ";" + ConZonas.ToString() + ";100", ubica);
            EnProceso = false;

            if (consctotal != null && consctotal.Any())
            {
                TitLista = TitLista.Replace(" (100)", "");
                if (consctotal.Count() == 100) TitLista += " (100)";

                if (ListaDatos == null) ListaDatos = new ObservableCollection<ListaGenerica>();
                else ListaDatos.Clear();

                ListaGenerica framedat = new ListaGenerica() { Campo1 = "Ubicacion", Campo2 = "Articulo"};
                // Vencimiento adds Vencimiento and Lote columns ahead of Pendiente and Lectura.
                // Columns 5 and 6 are shown only then, and this layout sets what SeleccionarDatos
                // stores.
                if (xvenc)
                {
                    framedat.Campo3 = "Vencimiento";
                    framedat.Campo4 = "Lote";
                    framedat.Campo5 = "Pendiente";
                    framedat.Campo6 = "Lectura";
                    VerCampo5 = true;
                    VerCampo6 = true;
                }
                else
                {
                    framedat.Campo3 = "Pendiente";
                    framedat.Campo4 = "Lectura";
                    VerCampo5 = false;
                    VerCampo6 = false;
                }

                ListaDatos.Insert(0, framedat);

                EnProceso = true;
                ListaGenerica dat;
                int a = 1;
                foreach (var c in consctotal)
                {
                    dat = new ListaGenerica() { Campo1 = c.IdUbicacion, Campo2 = c.IdArticulo };
                    if (xvenc)
                    {
                        // Only the date part is shown, as day/month/year, for example 05/03/2024.
                        dat.Campo3 = c.FechaVence.Date.ToString("dd/MM/yyyy");
                        dat.Campo4 = c.Lote;
                        dat.Campo5 = c.Diferencia.ToString();
                        dat.Campo6 = c.Lectura.ToString();
                    }
                    else
                    {
                        dat.Campo3 = c.Diferencia.ToString();
                        dat.Campo4 = c.Lectura.ToString();
                    }

                    ListaDatos.Insert(a, dat);
                    a++;
                }
                EnProceso = false;
            }
            else
            {
                // No rows: the old list is cleared so results from the previous filter don't stay
                // on screen.
                if (ListaDatos == null) ListaDatos = new ObservableCollection<ListaGenerica>();
                else ListaDatos.Clear();
            }
        }

        
        /// <summary>
        /// Carries a string command to listeners; this class sends only "Salir", to close the list.
        /// </summary>
        public class ListadeDatosMensaje : ValueChangedMessage<string>
        {
            public ListadeDatosMensaje(string value) : base(value)
            {
            }
        }
    }
}
