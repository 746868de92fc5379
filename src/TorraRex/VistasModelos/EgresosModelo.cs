/*
 * Drives the reading of an outgoing task one line at a time. The pending lines come from ApiRest
 * into Lineas, and Pos points at the line shown. For each line the operator reads the location,
 * which is skipped while it matches the last one read, then the article, then the quantity when
 * the task asks for typed quantities. Grabar sends the read and then updates the line, or drops it
 * once the server reports nothing pending. The view is steered by EgresosMensaje values sent
 * through WeakReferenceMessenger: "U", "A" or "C" when the location, article or quantity is the
 * next thing to read, and "LiberarT" or "CerrarT" once the task is released or closed. A
 * "SelecReg" message moves Pos to the row stored under DatosSelLISTADEDATOSEGR.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;
using TorraRex.Vistas;

namespace TorraRex.VistasModelos;

public class EgresosModelo : MvvmHelpers.BaseViewModel
{
    /// <summary>
    /// Task header: its IdDocUnif goes into every server call, and DigitarCant decides whether a
    /// quantity is typed or each read counts one.
    /// </summary>
    readonly ColTarea Tarea;
    readonly bool ConZonas;
    /// <summary>
    /// Zone filter for the detail query: control.Zonas when the task works by zones (empty if
    /// control is null), otherwise empty.
    /// </summary>
    readonly string UbicZona;
    /// <summary>
    /// Pending lines in server order; Grabar removes a line once the server reports nothing pending
    /// for it.
    /// </summary>
    List<ColTareaDet> Lineas = new();
    /// <summary>
    /// Index of the shown line; Mover wraps it and Grabar resets it to 0 when it falls past the
    /// end, so it stays inside Lineas while the list is not empty.
    /// </summary>
    int Pos;
    /// <summary>
    /// Location last confirmed by a correct read; any line in that same location shows it as read
    /// and goes straight to the article.
    /// </summary>
    string UbicLeida = "";

    bool verop;
    public bool VerOpciones { get => verop; set => SetProperty(ref verop, value); }
    string lbltar;
    public string LblTarea { get => lbltar; set => SetProperty(ref lbltar, value); }
    Color colub = Colors.Orange;
    public Color ColorUbic { get => colub; set => SetProperty(ref colub, value); }
    FontAttributes letub = FontAttributes.Bold;
    public FontAttributes LetraUbic { get => letub; set => SetProperty(ref letub, value); }
    string ubic;
    public string Ubicacion { get => ubic; set => SetProperty(ref ubic, value); }
    bool usaub = true;
    public bool UsaUbica { get => usaub; set => SetProperty(ref usaub, value); }
    string art;
    public string Articulo { get => art; set => SetProperty(ref art, value); }
    string lect;
    public string Lectura { get => lect; set => SetProperty(ref lect, value); }
    bool usalect;
    public bool UsaLect { get => usalect; set => SetProperty(ref usalect, value); }
    bool esmas = true;
    public bool EsMas { get => esmas; set => SetProperty(ref esmas, value); }
    bool esmenos;
    public bool EsMenos { get => esmenos; set => SetProperty(ref esmenos, value); }
    bool vervl;
    public bool VerVencLote { get => vervl; set => SetProperty(ref vervl, value); }
    DateTime venc = DateTime.Today;
    public DateTime Vencimiento { get => venc; set => SetProperty(ref venc, value); }
    string lote;
    public string Lote { get => lote; set => SetProperty(ref lote, value); }
    string artal;
    public string ArticALeer { get => artal; set => SetProperty(ref artal, value); }
    string desal;
    public string DescArtALeer { get => desal; set => SetProperty(ref desal, value); }
    string lbllect;
    public string LblLectura { get => lbllect; set => SetProperty(ref lbllect, value); }
    string lblpend;
    public string LblPendLeer { get => lblpend; set => SetProperty(ref lblpend, value); }
    string ultart;
    public string UltArtLeido { get => ultart; set => SetProperty(ref ultart, value); }
    string lectult;
    public string LectUltArtLeido { get => lectult; set => SetProperty(ref lectult, value); }
    bool proc;
    public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }

    public ICommand Opciones_Click => new Command(() => VerOpciones = !VerOpciones);
    public IAsyncRelayCommand UbicacionEnter => new AsyncRelayCommand(LeerUbicacion);
    public IAsyncRelayCommand ArticuloEnter => new AsyncRelayCommand(LeerArticulo);
    public IAsyncRelayCommand LecturaEnter => new AsyncRelayCommand(LeerLectura);
    /// <summary>
    /// When this runs while the current line's location is still unread, it sends "U" so the
    /// location is read first.
    /// </summary>
    public ICommand FocoArticulo => new Command(() => { if (UsaUbica && Lineas.Any()) Enviar("U"); });
    public ICommand MasMenos_Click => new Command(MasMenos);
    public ICommand Siguiente_Click => new Command(() => Mover(1));
    public ICommand Anterior_Click => new Command(() => Mover(-1));
    public IAsyncRelayCommand Igual_Click => new AsyncRelayCommand(() => CargarLineas(true));
    public IAsyncRelayCommand Pendientes_Click => new AsyncRelayCommand(VerPendientes);
    public IAsyncRelayCommand LiberarTarea_Click => new AsyncRelayCommand(Liberar);
    public IAsyncRelayCommand CerrarTarea_Click => new AsyncRelayCommand(() => Cerrar(Lineas.Any() ? "Quedan articulos pendientes, Cierra la Tarea ?" : "Cierra la Tarea ?"));

    public EgresosModelo(ColTarea tarea, ControlTareaEgreso control, bool conZonas)
    {
        Tarea = tarea;
        ConZonas = conZonas;
        UbicZona = conZonas ? control?.Zonas ?? "" : "";
        LblTarea = tarea.Descripcion;
        // Without typed quantities every read counts one, so Lectura starts at "1" and MasMenos
        // turns it into "-1".
        UsaLect = tarea.DigitarCant;
        Lectura = tarea.DigitarCant ? "" : "1";
        VerVencLote = Psi.UsaVencLote > 0;
        // Only "SelecReg" is acted on; this registration also receives the model's own "U", "A"
        // and "C" messages, and the value check ignores them.
        WeakReferenceMessenger.Default.Register<EgresosMensaje>(this, (r, m) => { if (m.Value == "SelecReg") SeleccionarLinea(); });
        // Not awaited: the constructor returns before the lines arrive, and the screen fills in
        // when CargarLineas calls MostrarLinea.
        _ = CargarLineas(false);
    }

    // Lineas pendientes de la tarea, en el orden de recorrido de las ubicaciones (y de la zona si corresponde).
    private async Task CargarLineas(bool mantener)
    {
        // With mantener, remembers the detail id of the shown line so that the same line stays
        // shown after the reload; otherwise 0.
        int iddet = mantener && Lineas.Any() ? Lineas[Pos].IdColTareaDet : 0;
        EnProceso = true;
        var det = await ApiRest.ConsDetalleTarea(";true;" + Tarea.IdDocUnif + ";" + UbicZona + ";" + Psi.LargoBase + ";false;" + (Psi.UsaVencLote != 0) + ";" + ConZonas + ";0", "");
        EnProceso = false;
        // A null answer is treated as no pending lines.
        Lineas = det?.ToList() ?? new();
        // FindIndex gives -1 when no line has the kept id, and Max turns that into the first line:
        // a kept line now at index 3 gives Pos 3, and a line no longer pending gives 0.
        Pos = Math.Max(0, Lineas.FindIndex(l => l.IdColTareaDet == iddet));
        MostrarLinea();
    }

    private void MostrarLinea()
    {
        // No lines left: the screen shows completion and the location entry is turned off.
        if (!Lineas.Any())
        {
            ArticALeer = "Tarea Completada"; DescArtALeer = ""; LblLectura = ""; LblPendLeer = "0";
            Ubicacion = ""; UsaUbica = false; ColorUbic = Colors.White; LetraUbic = FontAttributes.None;
            return;
        }
        var l = Lineas[Pos];
        bool leida = UbicLeida == l.IdUbicacion;
        Ubicacion = l.IdUbicacion;
        // An unread location keeps its entry on, in bold orange; a read one turns the entry off
        // and shows it in green.
        UsaUbica = !leida;
        ColorUbic = leida ? Colors.LightGreen : Colors.Orange;
        LetraUbic = leida ? FontAttributes.None : FontAttributes.Bold;
        ArticALeer = l.IdArticulo;
        DescArtALeer = l.Descripcion;
        LblLectura = l.Lectura.ToString();
        // Still to read: Cantidad 10 with Lectura 4 shows 6.
        LblPendLeer = (l.Cantidad - l.Lectura).ToString();
        // A line without a date shows today.
        Vencimiento = l.FechaVence == default ? DateTime.Today : l.FechaVence;
        Lote = l.Lote;
        Enviar(leida ? "A" : "U");
    }

    private void Mover(int paso)
    {
        if (!Lineas.Any()) return;
        // Wraps both ways: with 5 lines, going back from 0 gives (0 - 1 + 5) % 5 = 4, and going
        // forward from 4 gives 0.
        Pos = (Pos + paso + Lineas.Count) % Lineas.Count;
        MostrarLinea();
    }

    private async Task LeerUbicacion()
    {
        if (!Lineas.Any()) return;
        var l = Lineas[Pos];
        // Trimmed, case-insensitive comparison with the expected location; on a mismatch,
        // MostrarLinea puts the expected id back into Ubicacion.
        if ((Ubicacion ?? "").Trim().ToUpper() != l.IdUbicacion.ToUpper())
        {
            await Pta.MensajeAsync("Ubicacion Incorrecta, debe leer " + l.IdUbicacion);
            MostrarLinea();
            return;
        }
        // Marks the location as read, which also covers the following lines in the same location.
        UbicLeida = l.IdUbicacion;
        MostrarLinea();
    }

    private async Task LeerArticulo()
    {
        if (string.IsNullOrWhiteSpace(Articulo)) return;
        if (!Lineas.Any())
        {
            Articulo = "";
            await Pta.MensajeAsync("No quedan articulos pendientes");
            return;
        }
        // The article is accepted only once the line's location has been read.
        if (UsaUbica)
        {
            Articulo = "";
            await Pta.MensajeAsync("Debe leer la Ubicacion " + Lineas[Pos].IdUbicacion);
            Enviar("U");
            return;
        }
        // The read must equal the line's article exactly after trimming and upper-casing; unlike
        // SeleccionarLinea, a prefix does not match.
        if (Articulo.Trim().ToUpper() != Lineas[Pos].IdArticulo.ToUpper())
        {
            Articulo = "";
            await Pta.MensajeAsync("Articulo Incorrecto, debe leer " + Lineas[Pos].IdArticulo);
            Enviar("A");
            return;
        }
        // With typed quantities the save waits for the quantity entry; otherwise the read is saved
        // at once with Lectura "1" or "-1".
        if (Tarea.DigitarCant) Enviar("C");
        else await Grabar();
    }

    private async Task LeerLectura()
    {
        // Enter on the quantity: with no article it goes back to the article; an article that does
        // not fit the shown line goes through LeerArticulo again for its message; only a matching
        // article is saved.
        if (string.IsNullOrWhiteSpace(Articulo)) Enviar("A");
        else if (!Lineas.Any() || UsaUbica || Articulo.Trim().ToUpper() != Lineas[Pos].IdArticulo.ToUpper()) await LeerArticulo();
        else await Grabar();
    }

    /// <summary>
    /// Flips the sign mode; EsMenos always mirrors EsMas, and without typed quantities the sign is
    /// stored in Lectura itself.
    /// </summary>
    private void MasMenos()
    {
        EsMas = !EsMas;
        EsMenos = !EsMas;
        if (!Tarea.DigitarCant) Lectura = EsMas ? "1" : "-1";
    }

    private async Task Grabar()
    {
        int cant = Fto.CTInt(Lectura);
        // A typed quantity takes its sign from the mode: "5" and "-5" both give -5 with EsMenos,
        // while with EsMas the typed sign stays.
        if (Tarea.DigitarCant && EsMenos) cant = -Math.Abs(cant);
        // Zero is refused and the quantity is asked for again.
        if (cant == 0)
        {
            await Pta.MensajeAsync("Cantidad no Valida");
            Enviar("C");
            return;
        }
        var l = Lineas[Pos];
        // Date (yyyy-MM-dd) and lot are sent only when the system uses them; otherwise those
        // fields are empty but keep their place in the string.
        string param = Tarea.IdDocUnif + ";" + l.IdColTareaDet + ";" + l.IdUbicacion + ";" + Articulo.Trim().ToUpper() + ";" + cant + ";" +
                       (Psi.UsaVencLote != 0 ? l.FechaVence.ToString("yyyy-MM-dd") : "") + ";" + (Psi.UsaVencLote != 0 ? l.Lote : "") + ";" + Psi.UsuActual + ";" + Psi.IdEmpresa + ";" + Psi.IdEquipo;
        EnProceso = true;
        var resp = await ApiRest.GrabarLecturaEgreso(param);
        EnProceso = false;
        // The typed quantity is cleared whatever the answer.
        if (Tarea.DigitarCant) Lectura = "";
        // No answer, or an empty one, leaves the line unchanged and asks again for the quantity
        // or, when reads count one, for the cleared article.
        if (resp == null || !resp.Any())
        {
            if (!Tarea.DigitarCant) Articulo = "";
            Enviar(Tarea.DigitarCant ? "C" : "A");
            return;
        }
        Articulo = "";
        var d = resp.First();
        UltArtLeido = d.Art;
        LectUltArtLeido = d.Lecturas.ToString();
        // The server's pending count sets the local reading: Cantidad 10 with 3 pending gives
        // Lectura 7.
        l.Lectura = l.Cantidad - d.Pendientes;
        if (d.Pendientes <= 0)
        {
            // Removing a line shifts the next one into Pos; removing the last of 3 lines (Pos 2)
            // leaves 2 lines, and Pos wraps to 0.
            Lineas.RemoveAt(Pos);
            if (Pos >= Lineas.Count) Pos = 0;
        }
        MostrarLinea();
        if (Lineas.Any()) return;
        // With zones, an empty list only means this zone is done, so the whole task is queried for
        // lines still short of their quantity.
        if (ConZonas)
        {
            EnProceso = true;
            var resto = await ApiRest.ConsColTareaDet("IdDocUnif = " + Tarea.IdDocUnif + " And (Cantidad - Lectura) > 0", false, "");
            EnProceso = false;
            // A failed query stops here without closing or releasing the task.
            if (resto == null) return;
            // Other zones still have work, so the task is released (after the usual question)
            // instead of closed.
            if (resto.Any())
            {
                await Pta.MensajeAsync("Zona Completada, quedan articulos pendientes en la Tarea");
                await Liberar();
                return;
            }
        }
        await Cerrar("Tarea Completada, Cierra la Tarea ?");
    }

    private async Task VerPendientes()
    {
        VerOpciones = false;
        string ubica = Lineas.Any() ? Lineas[Pos].IdUbicacion : "";
        await Shell.Current.Navigation.PushAsync(new ListadeDatos(Tarea.IdDocUnif, "", "1;1;1;0;0;0", "E", UbicZona, ConZonas, ubica));
    }

    // Fila elegida en la lista de pendientes: "Ubicacion;Articulo" o "Ubicacion;Articulo;Vencimiento;Lote".
    private void SeleccionarLinea()
    {
        // The chosen row is read from preferences; a row with fewer than two fields is ignored.
        string[] s = Preferences.Get("DatosSelLISTADEDATOSEGR", "").Split(";");
        if (s.Length < 2) return;
        // The article matches by prefix; with four fields, the date (as dd/MM/yyyy text) and the
        // lot must match too, and a null lot counts as empty.
        int i = Lineas.FindIndex(l => l.IdUbicacion == s[0] && l.IdArticulo.StartsWith(s[1]) &&
                                      (s.Length < 4 || (l.FechaVence.ToString("dd/MM/yyyy") == s[2] && (l.Lote ?? "") == s[3])));
        // No matching line leaves Pos unchanged.
        if (i < 0) return;
        Pos = i;
        MostrarLinea();
    }

    private async Task Liberar()
    {
        VerOpciones = false;
        if (!await Pta.Pregunta("Libera la Tarea ?")) return;
        EnProceso = true;
        var resp = await ApiRest.LiberarTarea(Tarea.IdDocUnif + ";" + Psi.UsuActual);
        EnProceso = false;
        // A null answer ends here: the model stays registered and on the task.
        if (resp == null) return;
        // The model stops taking messages before telling the view that the task was released.
        WeakReferenceMessenger.Default.Unregister<EgresosMensaje>(this);
        Enviar("LiberarT");
    }

    private async Task Cerrar(string pregunta)
    {
        VerOpciones = false;
        if (!await Pta.Pregunta(pregunta)) return;
        EnProceso = true;
        var resp = await ApiRest.CerrarTarea(Tarea.IdDocUnif + ";" + Psi.UsuActual);
        EnProceso = false;
        if (resp == null) return;
        WeakReferenceMessenger.Default.Unregister<EgresosMensaje>(this);
        Enviar("CerrarT");
    }

    /// <summary>
    /// Every message goes through the default messenger, so it reaches each recipient registered
    /// for EgresosMensaje, this model included.
    /// </summary>
    private static void Enviar(string valor) => WeakReferenceMessenger.Default.Send(new EgresosMensaje(valor));

    public class EgresosMensaje : ValueChangedMessage<string>
    {
        public EgresosMensaje(string value) : base(value) { }
    }
}
