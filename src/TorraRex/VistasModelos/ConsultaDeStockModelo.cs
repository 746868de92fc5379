/*
 * Shows the stock of a scanned article. ConsultarArticulo asks the REST service for per-deposit
 * stock, using the options chosen in the settings panel. It then resets every display field and
 * fills the article header and stock list from the response. When the code has parts and some
 * stock is non-zero, it queries again per part and size, groups the result, and feeds the part
 * picker, whose selection filters the sizes list. Finally it loads the article image from base64.
 * The settings checkboxes write through to Preferences on every change, and Seteo_ValoresCargar
 * restores them.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;

namespace TorraRex.VistasModelos
{
    //Consulta de stock de un articulo: por deposito y, si el codigo tiene partes, por talle de cada color (parte 2).
    public class ConsultaDeStockModelo : MvvmHelpers.BaseViewModel
    {
        bool verseteo, encres, encsen, encpen, encloc, habloc, gridima, vertabart = true, vertabstk, verbotstk, proc;
        string art, artori, artdesc, artprec, partesel;
        ImageSource ima;
        Color colart = Colors.DodgerBlue, colstk = Colors.LightGray;
        ObservableCollection<Articulo> lstock, ltalles;
        ObservableCollection<string> lpartes;
        List<Articulo> porTalle; //stock por parte y talle del articulo consultado

        public bool VerSeteo { get => verseteo; set => SetProperty(ref verseteo, value); }
        /// <summary>
        /// Each of these setters saves to Preferences, so Seteo_ValoresCargar writes the values
        /// back as it loads them.
        /// </summary>
        public bool EncReservado { get => encres; set { SetProperty(ref encres, value); Preferences.Set("StkReservado", value); } }
        public bool EncSeniado { get => encsen; set { SetProperty(ref encsen, value); Preferences.Set("StkSeniado", value); } }
        public bool EncPendiente { get => encpen; set { SetProperty(ref encpen, value); Preferences.Set("StkPendiente", value); } }
        public bool EncStkLocal { get => encloc; set { SetProperty(ref encloc, value); Preferences.Set("StkLocal", value); } }
        public bool HabStkLocal { get => habloc; set => SetProperty(ref habloc, value); }
        public string Articulo { get => art; set => SetProperty(ref art, value); }
        public string ArtOriginal { get => artori; set => SetProperty(ref artori, value); }
        public string ArtDesc { get => artdesc; set => SetProperty(ref artdesc, value); }
        public string ArtPrec { get => artprec; set => SetProperty(ref artprec, value); }
        public ImageSource ImagenAct { get => ima; set => SetProperty(ref ima, value); }
        public bool GridImagen { get => gridima; set => SetProperty(ref gridima, value); }
        public Color ColArt { get => colart; set => SetProperty(ref colart, value); }
        public Color ColStk { get => colstk; set => SetProperty(ref colstk, value); }
        public bool VerTabArt { get => vertabart; set => SetProperty(ref vertabart, value); }
        public bool VerTabStk { get => vertabstk; set => SetProperty(ref vertabstk, value); }
        public bool VerBotonStk { get => verbotstk; set => SetProperty(ref verbotstk, value); }
        public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }
        public ObservableCollection<Articulo> ListaStockSource { get => lstock; set => SetProperty(ref lstock, value); }
        public ObservableCollection<Articulo> ListaTallesSource { get => ltalles; set => SetProperty(ref ltalles, value); }
        public ObservableCollection<string> ListaPartesSource { get => lpartes; set => SetProperty(ref lpartes, value); }
        public string ListaPartesSelectItem { get => partesel; set => SetProperty(ref partesel, value); }

        public ICommand Seteo_Click => new Command(() => VerSeteo = !VerSeteo);
        public IAsyncRelayCommand ArticuloEnter => new AsyncRelayCommand(ConsultarArticulo);
        public ICommand BotonArt_Click => new Command(() => Solapa(false));
        public ICommand BotonStk_Click => new Command(() => Solapa(true));
        public ICommand Menos_Click => new Command(() => MoverParte(-1));
        public ICommand Mas_Click => new Command(() => MoverParte(1));
        public ICommand ListaPartesSelecIndexChagCommand => new Command(() =>
            ListaTallesSource = new ObservableCollection<Articulo>((porTalle ?? new List<Articulo>()).Where(t => t.DesA == ListaPartesSelectItem)));

        //Carga los valores del seteo que se encuentran almacenados en el Preferences del dispositivo.
        public void Seteo_ValoresCargar()
        {
            EncReservado = Preferences.Get("StkReservado", false);
            EncSeniado = Preferences.Get("StkSeniado", false);
            EncPendiente = Preferences.Get("StkPendiente", false);
            HabStkLocal = Psi.IdTienda > 0; //solo un equipo de una tienda tiene stock local
            // Local stock stays off on an equipment without a shop, even if it was saved as on.
            EncStkLocal = HabStkLocal && Preferences.Get("StkLocal", false);
        }

        private void Solapa(bool stk)
        {
            VerTabArt = !stk;
            VerTabStk = stk;
            ColArt = stk ? Colors.LightGray : Colors.DodgerBlue;
            ColStk = stk ? Colors.DodgerBlue : Colors.LightGray;
        }

        private void MoverParte(int paso)
        {
            if (ListaPartesSource == null || !ListaPartesSource.Any()) return;
            // Clamp stops at both ends: with 3 parts and the last one selected, +1 stays on it.
            // With nothing selected, IndexOf gives -1, so either step lands on the first part.
            int i = Math.Clamp(ListaPartesSource.IndexOf(ListaPartesSelectItem) + paso, 0, ListaPartesSource.Count - 1);
            ListaPartesSelectItem = ListaPartesSource[i];
            // Runs the filter directly so the sizes follow the new part.
            ListaPartesSelecIndexChagCommand.Execute(null);
        }

        private async Task ConsultarArticulo()
        {
            if (string.IsNullOrWhiteSpace(Articulo)) return;
            string leido = Articulo.Trim().ToUpper();
            // The input is cleared at once for the next scan; the code read is kept in leido.
            Articulo = "";
            //Campos: descontar reservado, descontar seniado, sumar pendiente (S/N cada uno)
            string campos = (EncReservado ? "S" : "N") + (EncSeniado ? "S" : "N") + (EncPendiente ? "S" : "N");
            bool local = HabStkLocal && EncStkLocal;
            bool conPartes = Psi.LargoBase > 0; //el codigo tiene partes (talle, color) despues de la base

            EnProceso = true;
            // The same query is made with "N" here for the per-deposit rows, and again below with
            // "S" for rows split by part and size.
            var r = await ApiRest.ConsArtStk(Psi.IdEmpresa, 0, Psi.IdTienda, leido, campos, "N", local);
            EnProceso = false;
            // Fields are reset after the response but before the empty check, so a code with no
            // result leaves a blank article tab.
            ArtOriginal = ArtDesc = ArtPrec = "";
            ListaStockSource = new ObservableCollection<Articulo>();
            ListaPartesSource = new ObservableCollection<string>();
            ListaTallesSource = new ObservableCollection<Articulo>();
            porTalle = null;
            ImagenAct = null;
            GridImagen = VerBotonStk = false;
            Solapa(false);
            if (r == null || !r.Any()) return;

            var a = r.First();
            ArtOriginal = a.IdArt;
            ArtDesc = a.Des;
            ArtPrec = a.Pre;
            ListaStockSource = new ObservableCollection<Articulo>(r);

            // The second query uses the article code from the first response, not the text read,
            // and runs only when some deposit has non-zero stock.
            if (conPartes && r.Any(x => x.Stk != 0))
            {
                EnProceso = true;
                var t = await ApiRest.ConsArtStk(Psi.IdEmpresa, 0, Psi.IdTienda, a.IdArt, campos, "S", local);
                EnProceso = false;
                //stock por parte y talle, sumado entre los depositos consultados
                porTalle = t?.Where(x => !string.IsNullOrEmpty(x.DesT)).GroupBy(x => (x.DesA, x.DesT))
                    .Select(g => new Articulo { DesA = g.Key.DesA, DesT = g.Key.DesT, Stk = g.Sum(x => x.Stk) }).ToList();
                if (porTalle != null && porTalle.Any())
                {
                    ListaPartesSource = new ObservableCollection<string>(porTalle.Select(x => x.DesA).Distinct());
                    // The first part is preselected and filtered so the sizes tab opens with data;
                    // only in this case is the stock tab button shown.
                    ListaPartesSelectItem = ListaPartesSource.First();
                    ListaPartesSelecIndexChagCommand.Execute(null);
                    VerBotonStk = true;
                }
            }

            EnProceso = true;
            var img = await ApiRest.ConsArtImagen(Psi.IdEmpresa, Psi.IdTienda, a.IdArt);
            EnProceso = false;
            // The image comes from the first result; a missing or empty string leaves the image
            // grid hidden.
            var b64 = img?.FirstOrDefault()?.Ima;
            if (!string.IsNullOrEmpty(b64))
            {
                byte[] bytes = Convert.FromBase64String(b64);
                // The byte array is captured, so each time the stream is requested a new
                // MemoryStream is built over the same bytes.
                ImagenAct = ImageSource.FromStream(() => new MemoryStream(bytes));
                GridImagen = true;
            }
        }
    }
}
