/*
 * Builds a list of stock moves between locations of the current deposit and sends them in one
 * request. In article mode, an origin and a destination are validated first. Then an article is
 * read with its available quantity at the origin, optionally followed by a due date and lot, and
 * then a quantity. Agregar merges each reading into a row keyed by article, origin, destination,
 * date and lot, and the rows drawing on one origin may not exceed the available amount. In LPN
 * mode only the destination is entered, and each LPN read becomes a row with its units and current
 * location. The Mas/Menos switch makes readings remove instead of add, and Grabar posts
 * ListaGrabar and clears it on "OK".
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;

namespace TorraRex.VistasModelos
{
    //Cambio de ubicacion: mueve stock entre ubicaciones del deposito, por articulo o por LPN.
    public class CambioUbicacionModelo : MvvmHelpers.BaseViewModel
    {
        /// <summary>
        /// Defaults set the starting screen: quantity typing shown, location entry enabled, article
        /// data visible and Mas mode on. porLpn selects LPN mode.
        /// </summary>
        bool porLpn, verop, verdig = true, usal, usau = true, verart = true, esmas = true, esmenos, usav, usalo, proc;
        /// <summary>
        /// udeOk and uaOk hold the last origin and destination codes accepted by the server. lect
        /// starts at "1", so one unit is added per scan.
        /// </summary>
        string ude, ua, artlpn, lect = "1", venc, lote, udeOk, uaOk;
        Color colart, collpn;
        int dispo; //disponible del articulo leido en la ubicacion origen
        string artLeido; //articulo aceptado, a la espera de vencimiento/lote/cantidad

        public bool VerOpciones { get => verop; set => SetProperty(ref verop, value); }
        public bool VerDigCant { get => verdig; set => SetProperty(ref verdig, value); }
        public bool UsaLect { get => usal; set => SetProperty(ref usal, value); }
        public bool UsaUbica { get => usau; set => SetProperty(ref usau, value); }
        public bool VerDatArt { get => verart; set => SetProperty(ref verart, value); }
        public bool EsMas { get => esmas; set => SetProperty(ref esmas, value); }
        public bool EsMenos { get => esmenos; set => SetProperty(ref esmenos, value); }
        public bool UsaVenc { get => usav; set => SetProperty(ref usav, value); }
        public bool UsaLote { get => usalo; set => SetProperty(ref usalo, value); }
        public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }
        public string UbicacionDe { get => ude; set => SetProperty(ref ude, value); }
        public string UbicacionA { get => ua; set => SetProperty(ref ua, value); }
        public string ArticuloLPN { get => artlpn; set => SetProperty(ref artlpn, value); }
        public string Lectura { get => lect; set => SetProperty(ref lect, value); }
        public string Vencimiento { get => venc; set => SetProperty(ref venc, value); }
        public string Lote { get => lote; set => SetProperty(ref lote, value); }
        public Color ColArt { get => colart; set => SetProperty(ref colart, value); }
        public Color ColLPN { get => collpn; set => SetProperty(ref collpn, value); }
        public ObservableCollection<CambiarUbic> ListaGrabar { get; } = new ObservableCollection<CambiarUbic>();

        public ICommand Opciones_Click => new Command(() => VerOpciones = !VerOpciones);
        public ICommand BotonPorArt_Click => new Command(() => PorLpn(false));
        public ICommand BotonPorLPN_Click => new Command(() => PorLpn(true));
        /// <summary>
        /// The quantity-typing choice is saved under "DigCantCAMBIOUBIC". With it on, the quantity
        /// field starts empty for typing; with it off, the field stays at "1".
        /// </summary>
        public ICommand ToggledCommand => new Command(() => { Preferences.Set("DigCantCAMBIOUBIC", UsaLect); Lectura = UsaLect ? "" : "1"; });
        /// <summary>
        /// EsMenos is kept as the opposite of EsMas, so exactly one of the two is on.
        /// </summary>
        public ICommand MasMenos_Click => new Command(() => { EsMas = !EsMas; EsMenos = !EsMas; });
        /// <summary>
        /// Removes the row at the end of the list; does nothing when the list is empty.
        /// </summary>
        public ICommand EliminarLec_Click => new Command(() => { if (ListaGrabar.Any()) ListaGrabar.RemoveAt(ListaGrabar.Count - 1); });
        public ICommand SwipeRightCommand => new Command<CambiarUbic>(c => ListaGrabar.Remove(c));
        public IAsyncRelayCommand UbicacionDeEnter => new AsyncRelayCommand(async () => await ValidarDe());
        public IAsyncRelayCommand UbicacionAEnter => new AsyncRelayCommand(async () => await ValidarA());
        public IAsyncRelayCommand ArticuloLPNEnter => new AsyncRelayCommand(LeerArticuloLPN);
        public IAsyncRelayCommand VencimEnter => new AsyncRelayCommand(LeerVencimiento);
        public IAsyncRelayCommand LoteEnter => new AsyncRelayCommand(LeerLote);
        public IAsyncRelayCommand LecturaEnter => new AsyncRelayCommand(LeerCantidad);
        public IAsyncRelayCommand Grabar_Click => new AsyncRelayCommand(Grabar);

        public CambioUbicacionModelo()
        {
            UsaLect = Preferences.Get("DigCantCAMBIOUBIC", false);
            Lectura = UsaLect ? "" : "1";
            // Starts in article mode, which also clears the reading fields.
            PorLpn(false);
        }

        private void PorLpn(bool lpn)
        {
            porLpn = lpn;
            ColArt = lpn ? Colors.LightGray : Colors.DodgerBlue;
            ColLPN = lpn ? Colors.DodgerBlue : Colors.LightGray;
            VerDatArt = !lpn; //un LPN se mueve desde donde esta
            VerDigCant = !lpn;
            // Switching mode clears any article in progress but keeps the rows in ListaGrabar and
            // the validated locations.
            Limpiar();
        }

        private void Limpiar()
        {
            artLeido = null;
            ArticuloLPN = "";
            Vencimiento = "";
            Lote = "";
            UsaVenc = UsaLote = false;
            UsaUbica = true;
            // With quantity typing off, each accepted reading counts as one unit.
            if (!UsaLect) Lectura = "1"; else Lectura = "";
        }

        //Valida una ubicacion contra el deposito y devuelve su codigo, o null.
        private async Task<string> ValidarUbic(string ubic)
        {
            if (string.IsNullOrWhiteSpace(ubic)) return null;
            EnProceso = true;
            var r = await ApiRest.ConsUbicacionDep(Psi.IdDeposito, ubic.Trim().ToUpper(), true);
            EnProceso = false;
            // Returns the IdUbicacion of the first match, so the field is replaced by the server's
            // code. Null comes back for a blank entry or no result.
            return r?.FirstOrDefault()?.IdUbicacion;
        }

        private async Task<bool> ValidarDe()
        {
            // Skips the server call when the field still shows the accepted code. If "a01" was
            // accepted and the server returned "A01", a later Enter on "A01" returns true without
            // a call.
            if (udeOk != null && udeOk == UbicacionDe) return true;
            udeOk = await ValidarUbic(UbicacionDe);
            // On failure the field is cleared and udeOk becomes null, so the next check queries
            // the server again.
            UbicacionDe = udeOk ?? "";
            return udeOk != null;
        }

        private async Task<bool> ValidarA()
        {
            if (uaOk != null && uaOk == UbicacionA) return true;
            uaOk = await ValidarUbic(UbicacionA);
            UbicacionA = uaOk ?? "";
            return uaOk != null;
        }

        private async Task LeerArticuloLPN()
        {
            if (string.IsNullOrWhiteSpace(ArticuloLPN)) return;
            string leido = ArticuloLPN.Trim().ToUpper();
            // The origin is required only in article mode; in LPN mode the origin comes from the
            // LPN's own location.
            if (!porLpn && string.IsNullOrWhiteSpace(UbicacionDe)) { await Pta.MensajeAsync("Falta Ingresar Ubicacion Origen"); ArticuloLPN = ""; return; }
            if (string.IsNullOrWhiteSpace(UbicacionA)) { await Pta.MensajeAsync("Falta Ingresar Ubicacion Destino"); ArticuloLPN = ""; return; }
            // In LPN mode only the destination is validated.
            if ((!porLpn && !await ValidarDe()) || !await ValidarA()) { ArticuloLPN = ""; return; }

            if (porLpn)
            {
                //BuscarLPN: Id = unidades del LPN, Desc = ubicacion donde esta
                EnProceso = true;
                // The request string is company;deposit;code as read.
                var r = await ApiRest.BuscarLPN(Psi.IdEmpresa + ";" + Psi.IdDeposito + ";" + leido);
                EnProceso = false;
                var l = r?.FirstOrDefault();
                if (l == null) { ArticuloLPN = ""; return; }
                // LPN rows are matched on the code as read, so one LPN can appear in the list only
                // once.
                var ya = ListaGrabar.FirstOrDefault(c => c.Tipo == "L" && c.Artic == leido);
                // With Menos, the LPN read is removed from the list. Otherwise it is refused if it
                // is already listed or already sits in the destination; if not, it is added with
                // its units and its current location as origin.
                if (EsMenos)
                {
                    if (ya != null) ListaGrabar.Remove(ya);
                    else await Pta.MensajeAsync("El LPN " + leido + " no esta en las Lecturas");
                }
                else if (ya != null) await Pta.MensajeAsync("El LPN " + leido + " ya fue Leido");
                else if (l.Desc == uaOk) await Pta.MensajeAsync("El LPN " + leido + " ya esta en la Ubicacion " + uaOk);
                else ListaGrabar.Add(new CambiarUbic { Tipo = "L", Artic = leido, Cant = l.Id.ToString(), UbicD = l.Desc, UbicA = uaOk, Venc = "", Lote = "" });
                // The field is cleared after every LPN outcome so the next code can be scanned.
                ArticuloLPN = "";
                return;
            }

            // Compares the accepted codes, so two entries that resolve to the same location are
            // caught.
            if (udeOk == uaOk) { await Pta.MensajeAsync("La Ubicacion Destino debe ser distinta a la de Origen"); ArticuloLPN = ""; return; }
            //ConsArtUbicacion: Id = disponible del articulo en la ubicacion, Desc = articulo
            EnProceso = true;
            // The request string is company;deposit;origin;code as read.
            var a = await ApiRest.ConsArtUbicacion(Psi.IdEmpresa + ";" + Psi.IdDeposito + ";" + udeOk + ";" + leido);
            EnProceso = false;
            var d = a?.FirstOrDefault();
            if (d == null) { ArticuloLPN = ""; return; }
            // The server's article code replaces what was read, so rows group by that code
            // whatever form was scanned.
            artLeido = d.Desc;
            ArticuloLPN = d.Desc;
            dispo = d.Id;
            // The location fields are locked once an article is accepted; Limpiar unlocks them
            // after the reading is handled.
            UsaUbica = false;
            // When due date and lot are in use, the flow stops here and continues in
            // LeerVencimiento and LeerLote, where dispo is replaced by that lot's amount.
            if (Psi.UsaVencLote != 0) { UsaVenc = UsaLote = true; return; }
            // Without quantity typing one unit is added at once; with it, LeerCantidad adds the
            // typed amount.
            if (!UsaLect) await Agregar(1);
        }

        private async Task LeerVencimiento()
        {
            if (artLeido == null) return;
            // Sistema.ValidarFecha decides validity. An accepted date has its dashes turned into
            // slashes for parsing and is then shown as dd-MM-yyyy, the form LeerLote and Agregar
            // parse exactly.
            if (!await Sistema.ValidarFecha(Vencimiento?.Trim())) Vencimiento = "";
            else Vencimiento = DateTime.Parse(Vencimiento.Trim().Replace("-", "/")).ToString("dd-MM-yyyy");
        }

        //Con vencimiento y lote, el disponible es el de ese vencimiento y lote en la ubicacion origen.
        private async Task LeerLote()
        {
            if (artLeido == null) return;
            // If the date field is not yet in dd-MM-yyyy, it is normalized first, and the lot is
            // not checked on this Enter.
            if (!DateTime.TryParseExact(Vencimiento, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime f)) { await LeerVencimiento(); return; }
            EnProceso = true;
            // The request string is deposit;origin;article.
            var r = await ApiRest.CargarArticuloDisponible(Psi.IdDeposito + ";" + udeOk + ";" + artLeido);
            EnProceso = false;
            if (r == null) return;
            // Only stock outside any LPN counts. The typed lot is compared trimmed and uppercased,
            // and a null lot from the server matches an empty one.
            var d = r.FirstOrDefault(c => string.IsNullOrEmpty(c.IdLPN) && c.FechaVence.Date == f.Date && (c.Lote ?? "") == (Lote ?? "").Trim().ToUpper());
            if (d == null) { await Pta.MensajeAsync("No hay Disponible con ese Vencimiento y Lote en " + udeOk); return; }
            // The server's lot replaces the typed one, so rows carry the stored form.
            Lote = d.Lote;
            dispo = d.Cantidad;
            // Clearing UsaVenc lets LeerCantidad continue, since it returns early while UsaVenc is
            // true.
            UsaVenc = UsaLote = false;
            if (!UsaLect) await Agregar(1);
        }

        private async Task LeerCantidad()
        {
            if (artLeido == null || UsaVenc) return;
            // Accepts 1 to 99999; for example "0", "-3", "100000" or "abc" are rejected and the
            // field is cleared.
            if (!int.TryParse(Lectura, out int cant) || cant <= 0 || cant > 99999)
            {
                await Pta.MensajeAsync("Cantidad No Valida");
                Lectura = "";
                return;
            }
            await Agregar(cant);
        }

        //Suma (o resta, con Menos) la lectura a la fila de ese movimiento.
        private async Task Agregar(int cant)
        {
            // Rows store the date as yyyy-MM-dd, rewritten from the dd-MM-yyyy value shown on
            // screen. Without due date and lot, both the date and the lot are empty.
            string v = Psi.UsaVencLote != 0 ? DateTime.ParseExact(Vencimiento, "dd-MM-yyyy", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd") : "";
            string lo = Psi.UsaVencLote != 0 ? Lote : "";
            // Readings with the same article, origin, destination, date and lot merge into one
            // row.
            var fila = ListaGrabar.FirstOrDefault(c => c.Tipo == "A" && c.Artic == artLeido && c.UbicD == udeOk && c.UbicA == uaOk && c.Venc == v && c.Lote == lo);
            // Availability is checked against all rows from this origin for the article, date and
            // lot, whatever their destination. Example: with dispo 10 and rows of 6 and 3 to two
            // destinations, a reading of 2 fails and the message shows 1.
            int leidos = ListaGrabar.Where(c => c.Tipo == "A" && c.Artic == artLeido && c.UbicD == udeOk && c.Venc == v && c.Lote == lo).Sum(c => int.Parse(c.Cant));
            // In Menos mode, a reading equal to or larger than the row's quantity drops the row,
            // and a smaller one lowers it; a row of 5 minus 2 leaves 3.
            if (EsMenos)
            {
                if (fila == null) await Pta.MensajeAsync("No hay Lecturas del Articulo " + artLeido);
                else if (int.Parse(fila.Cant) <= cant) ListaGrabar.Remove(fila);
                else Reemplazar(fila, int.Parse(fila.Cant) - cant);
            }
            else if (leidos + cant > dispo)
            {
                await Pta.MensajeAsync("Cantidad Supera el Disponible (" + (dispo - leidos) + ") de " + artLeido + " en " + udeOk);
                // Limpiar is skipped here, so the article stays selected for another try; with
                // quantity typing the amount is cleared for re-entry.
                if (UsaLect) Lectura = "";
                return;
            }
            else if (fila == null) ListaGrabar.Add(new CambiarUbic { Tipo = "A", Artic = artLeido, Cant = cant.ToString(), Venc = v, Lote = lo, UbicD = udeOk, UbicA = uaOk });
            else Reemplazar(fila, int.Parse(fila.Cant) + cant);
            // After any Menos outcome or a successful add, the article is cleared and the
            // locations unlocked.
            Limpiar();
        }

        //CambiarUbic no avisa sus cambios: se reemplaza la fila para que la lista la muestre.
        private void Reemplazar(CambiarUbic f, int cant)
        {
            // Assigning by index keeps the new row in the same position as the old one.
            ListaGrabar[ListaGrabar.IndexOf(f)] = new CambiarUbic { Tipo = f.Tipo, Artic = f.Artic, Cant = cant.ToString(), Venc = f.Venc, Lote = f.Lote, UbicD = f.UbicD, UbicA = f.UbicA };
        }

        private async Task Grabar()
        {
            if (!ListaGrabar.Any()) { await Pta.MensajeAsync("No hay Lecturas para Grabar"); return; }
            EnProceso = true;
            // The rows are sent with a header string of company;deposit;user;equipment.
            string r = await ApiRest.GrabarCambioUbic(ListaGrabar, Psi.IdEmpresa + ";" + Psi.IdDeposito + ";" + Psi.UsuActual + ";" + Psi.IdEquipo);
            EnProceso = false;
            // On a null result the list is kept so it can be sent again. Any text other than "OK"
            // is shown as the message.
            if (r == null) return;
            if (r != "OK") { await Pta.MensajeAsync(r); return; }
            ListaGrabar.Clear();
            VerOpciones = false;
            Limpiar();
            await Pta.MensajeAsync("Cambio de Ubicacion Grabado");
        }
    }
}
