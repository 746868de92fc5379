/*
 * Looks up one code, typed or picked from the list, that may be an article, a location or an LPN.
 * It fills a result list and a distinct LPN list from the rows the API returns. Both the Enter
 * command and picking a row of ListaStock lead to Consultar, so picking a row queries again with
 * that row's IdArtUbicLPN and the user can drill from an article to a location to an LPN. The
 * header labels come from the first row's Tipo, and a null reply clears every shown field.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;

namespace TorraRex.VistasModelos
{
    //Consulta de un articulo (sus ubicaciones), una ubicacion (sus articulos y LPN) o un LPN (su contenido).
    public class ConsultaUbicacionModelo : MvvmHelpers.BaseViewModel
    {
        string aul, lblori, ori, actdesc, titl, lpnsel;
        bool verdesc, verlpn, proc;
        ObservableCollection<UbicacionArt> stock;
        ObservableCollection<string> lpns;
        UbicacionArt stksel;

        public string ArticUbicLPN { get => aul; set => SetProperty(ref aul, value); }
        public string LblOriginal { get => lblori; set => SetProperty(ref lblori, value); }
        public string Original { get => ori; set => SetProperty(ref ori, value); }
        public string ActDesc { get => actdesc; set => SetProperty(ref actdesc, value); }
        public bool VerActDesc { get => verdesc; set => SetProperty(ref verdesc, value); }
        public string TitLista { get => titl; set => SetProperty(ref titl, value); }
        public bool VerLpn { get => verlpn; set => SetProperty(ref verlpn, value); }
        public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }
        public ObservableCollection<UbicacionArt> ListaStock { get => stock; set => SetProperty(ref stock, value); }
        public UbicacionArt ListaStockSelectItem { get => stksel; set => SetProperty(ref stksel, value); }
        public ObservableCollection<string> ListaLpn { get => lpns; set => SetProperty(ref lpns, value); }
        public string ListaLpnSelectItem { get => lpnsel; set => SetProperty(ref lpnsel, value); }

        public IAsyncRelayCommand ArticUbicLPNEnter => new AsyncRelayCommand(Consultar);
        public ICommand SelecListaStockCmd => new Command(async () =>
        {
            // Nothing is queried when the selection is empty, which is the state Consultar leaves
            // it in.
            if (ListaStockSelectItem == null) return;
            ArticUbicLPN = ListaStockSelectItem.IdArtUbicLPN;
            await Consultar();
        });

        private async Task Consultar()
        {
            if (string.IsNullOrWhiteSpace(ArticUbicLPN)) return;
            // The key is trimmed and uppercased before the entry is cleared, so the field is ready
            // for the next scan while the request runs; e.g. ' a12-3 ' is sent as 'A12-3'.
            string buscado = ArticUbicLPN.Trim().ToUpper();
            ArticUbicLPN = "";
            // The old selection is dropped before the list it belongs to is replaced.
            ListaStockSelectItem = null;
            EnProceso = true;
            var r = await ApiRest.ConsBuscoArtUbicacion(Psi.IdEmpresa, buscado);
            EnProceso = false;
            // A null reply empties the screen instead of keeping the previous result, and new
            // empty collections replace the old ones so bound lists clear.
            if (r == null)
            {
                LblOriginal = Original = ActDesc = TitLista = "";
                VerActDesc = VerLpn = false;
                ListaStock = new ObservableCollection<UbicacionArt>();
                ListaLpn = new ObservableCollection<string>();
                return;
            }
            //Tipo: lo que se consulto (A articulo, U ubicacion, L LPN); cada fila es lo que contiene o donde esta
            var p = r.First();
            // First() assumes a non-null reply holds at least one row, and the header comes only
            // from that row; any Tipo other than A or U is shown as an LPN.
            LblOriginal = p.Tipo == "A" ? "Art:" : p.Tipo == "U" ? "Ubic:" : "LPN:";
            TitLista = p.Tipo == "A" ? "Ubicaciones del Articulo" : p.Tipo == "U" ? "Articulos en la Ubicacion" : "Contenido del LPN";
            Original = p.IdOri;
            ActDesc = p.DescOri;
            VerActDesc = !string.IsNullOrEmpty(p.DescOri);
            ListaStock = new ObservableCollection<UbicacionArt>(r);
            // Rows without an LPN are skipped and duplicates collapsed, e.g. rows with L1, L1, ''
            // and L2 give L1, L2; the first is selected, and the LPN panel shows only when the
            // list is not empty.
            ListaLpn = new ObservableCollection<string>(r.Where(c => !string.IsNullOrEmpty(c.IdLPN)).Select(c => c.IdLPN).Distinct());
            VerLpn = ListaLpn.Any();
            ListaLpnSelectItem = ListaLpn.FirstOrDefault();
        }
    }
}
