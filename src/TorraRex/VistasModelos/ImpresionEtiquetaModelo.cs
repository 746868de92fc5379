/*
 * Drives a label-printing screen: the user types an article code, which is looked up through
 * ApiRest, then a quantity, then picks a label design and a paired Bluetooth printer, and the
 * label data built by the server is sent to that printer. Input focus is steered by sending
 * ImpresionEtiquetaMensaje with "Art", "Cant" or "Imp" through WeakReferenceMessenger to whatever
 * listener the view registers. LoadData must run first: it resets the fields, fills the design
 * list and restores the saved design, then scans for printers. Printers are held in two parallel
 * collections, device objects and numbered names, and printing resolves the device from the
 * selected name's number.
 */
using CommunityToolkit.Mvvm.Input;
using TorraRex.Servicios;
using TorraRex.Utilidades;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging.Messages;
using TorraRex.Modelos;
using CommunityToolkit.Mvvm.Messaging;
using InTheHand.Net;


namespace TorraRex.VistasModelos
{
    public class ImpresionEtiquetaModelo : MvvmHelpers.BaseViewModel
    {
        /// <summary>
        /// Passed to the printer scan, and replaced with a new BluetoothClient on every print
        /// attempt.
        /// </summary>
        BluetoothClient dispositivoBluetooth;

        /// <summary>
        /// Carries the key of the field that should take focus next; this class sends only "Art",
        /// "Cant" and "Imp".
        /// </summary>
        public class ImpresionEtiquetaMensaje : ValueChangedMessage<string>
        {
            public ImpresionEtiquetaMensaje(string value) : base(value)
            {
            }
        }

        public ObservableCollection<string> Dis { get; private set; }
        /// <summary>
        /// Holds design entries formatted as "IdDis - Desc"; the text before the first "-" is
        /// parsed back into the design id when printing.
        /// </summary>
        public ObservableCollection<string> ListaDis
        {
            get => Dis;
            set
            {
                Dis = value;
                OnPropertyChanged();
            }
        }
        public string selitemdis;
        public string ListaDisSelectItem
        {
            get => selitemdis;
            set
            {
                selitemdis = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> Btnom { get; private set; }
        /// <summary>
        /// Holds entries formatted as "n - DeviceName", where n is the 1-based position of the same
        /// device in ListaBT.
        /// </summary>
        public ObservableCollection<string> ListaBTNom
        {
            get => Btnom;
            set
            {
                Btnom = value;
                OnPropertyChanged();
            }
        }
        public string selitembtnom;
        public string ListaBTNomSelectItem
        {
            get => selitembtnom;
            set
            {
                selitembtnom = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<BluetoothDeviceInfo> Bt { get; private set; }
        /// <summary>
        /// Kept in the same order as ListaBTNom, because printing indexes this list with the number
        /// taken from the selected name.
        /// </summary>
        public ObservableCollection<BluetoothDeviceInfo> ListaBT
        {
            get => Bt;
            set
            {
                Bt = value;
                OnPropertyChanged();
            }
        }
        public BluetoothDeviceInfo selitembt;
        public BluetoothDeviceInfo ListaBTSelectItem
        {
            get => selitembt;
            set
            {
                selitembt = value;
                OnPropertyChanged();
            }
        }

        private string idArt;
        public string IdArticulo
        {
            get => idArt;
            set
            {
                SetProperty(ref idArt, value);
            }
        }

        private string dArt;
        public string DescArtic
        {
            get => dArt;
            set
            {
                SetProperty(ref dArt, value);
            }
        }

        private string lect;
        public string Cantidad
        {
            get => lect;
            set
            {
                SetProperty(ref lect, value);
            }
        }

        private bool proc;
        public bool EnProceso
        {
            get => proc;
            set
            {
                SetProperty(ref proc, value);
            }
        }

        /// <summary>
        /// Last result of ConsDisenioEtiqueta, kept as the source that ListaDis is rebuilt from.
        /// </summary>
        IEnumerable<Disenio> disenio;

        /// <summary>
        /// Each command property builds a new AsyncRelayCommand on every read.
        /// </summary>
        public IAsyncRelayCommand ArticuloEnter => new AsyncRelayCommand(IrCantValArt);

        public IAsyncRelayCommand CantidadEnter => new AsyncRelayCommand(IrImprimir);

        public IAsyncRelayCommand LoadDataCommand => new AsyncRelayCommand(LoadData);

        public IAsyncRelayCommand ImprimirCPCL_Click => new AsyncRelayCommand(ImprimirCPCLClick);

        public IAsyncRelayCommand BuscarImpreBT_Click => new AsyncRelayCommand(BuscarImpreBTClick);

        /// <summary>
        /// Looks the typed code up with company and store from Psi. On a null result it clears both
        /// fields and sends focus back to "Art". Otherwise it replaces the typed code with the
        /// first match's IdArt and shows its Des, then moves focus to "Cant".
        /// </summary>
        private async Task IrCantValArt()
        {
            var cArt = await ApiRest.ConsArtStk(Psi.IdEmpresa, 0, Psi.IdTienda, IdArticulo, "S", "S", true);
            if (cArt == null)
            {
                await Pta.MensajeAsync("No se encontro el Articulo " + IdArticulo);
                IdArticulo = string.Empty;
                DescArtic = string.Empty;
                WeakReferenceMessenger.Default.Send(new ImpresionEtiquetaMensaje("Art"));
                return;
            }
            else
            {
                IdArticulo = cArt.FirstOrDefault().IdArt;
                DescArtic = cArt.FirstOrDefault().Des;
                WeakReferenceMessenger.Default.Send(new ImpresionEtiquetaMensaje("Cant"));
            }
        }

        /// <summary>
        /// With an article present, the quantity must parse as an int from 0 to 9999. For example,
        /// "10000" shows an error, resets the quantity to "1" and keeps focus on "Cant". "0" passes
        /// here and moves focus to "Imp", but printing later rejects it.
        /// </summary>
        private async Task IrImprimir()
        {
            if(!string.IsNullOrEmpty(IdArticulo))
            {
                if (!int.TryParse(Cantidad, out int cant) || cant > 9999 || cant < 0)
                {
                    await Pta.MensajeAsync("Cantidad No Valida");
                    Cantidad = "1";
                    WeakReferenceMessenger.Default.Send(new ImpresionEtiquetaMensaje("Cant"));
                    return;
                }
                WeakReferenceMessenger.Default.Send(new ImpresionEtiquetaMensaje("Imp"));
            }
            else
            {
                await Pta.MensajeAsync("Falta Ingresar el Articulo");
                WeakReferenceMessenger.Default.Send(new ImpresionEtiquetaMensaje("Art"));
            }
        }

        /// <summary>
        /// Clears the article and sets the quantity to "1" before loading, so each screen load
        /// starts a fresh label.
        /// </summary>
        private async Task LoadData()
        {
            IdArticulo = string.Empty;
            DescArtic = string.Empty;
            Cantidad = "1";
            try
            {
                // Holds the last design used, stored by ImprimirCPCLClick, or "" if none has been
                // saved.
                string DisAnt = Preferences.Get("DisenioEtiqueta", "");
                disenio = await ApiRest.ConsDisenioEtiqueta();
                if (disenio != null)
                {
                    if (ListaDis == null)
                        ListaDis = new ObservableCollection<string>();
                    else
                        ListaDis.Clear();

                    bool exisDis = false;
                    foreach (Disenio SAlm in disenio)
                    {
                        ListaDis.Add(SAlm.IdDis + " - " + SAlm.Desc);
                        // The saved text must match the rebuilt "IdDis - Desc" exactly. If "3 -
                        // Caja" was saved and still exists it is reselected, otherwise the first
                        // design is selected.
                        if (DisAnt == SAlm.IdDis + " - " + SAlm.Desc)
                        {
                            exisDis = true;
                        }
                    }
                    if (ListaDis != null)
                    {
                        if (exisDis)
                            ListaDisSelectItem = DisAnt;
                        else
                            ListaDisSelectItem = ListaDis.FirstOrDefault();
                    }
                }
                // The printer scan runs even when no designs came back; it shows its own errors.
                await BuscarImpreBTClick();
            }
            catch (Exception ex)
            {
                EnProceso = false;
                await Pta.MensajeAsync("Error al Cargar Diseños " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the device list from ConsultaPermisosBluetooth and rebuilds both printer
        /// collections from it. EnProceso is true only while that call runs. A null list leaves the
        /// previous collections and selections unchanged.
        /// </summary>
        private async Task BuscarImpreBTClick()
        {
            try
            {
                EnProceso = true;
                List<BluetoothDeviceInfo> Lbt = await ImpresionBluetooth.ConsultaPermisosBluetooth(dispositivoBluetooth);
                EnProceso = false;
                if (Lbt != null)
                {
                    if (ListaBT == null)
                        ListaBT = new ObservableCollection<BluetoothDeviceInfo>();
                    else
                        ListaBT.Clear();

                    if (ListaBTNom == null)
                        ListaBTNom = new ObservableCollection<string>();
                    else
                        ListaBTNom.Clear();

                    foreach (BluetoothDeviceInfo bt in Lbt)
                    {
                        ListaBT.Add(bt);
                    }

                    if (ListaBT != null)
                        ListaBTSelectItem = ListaBT.FirstOrDefault();

                    // Numbering starts at 1, so RealizaImpresionDesdePagina subtracts 1 to index
                    // ListaBT.
                    int i = 1;
                    foreach (BluetoothDeviceInfo bt in Lbt)
                    {
                        ListaBTNom.Add(i + " - " + bt.DeviceName);
                        i = i + 1;
                    }
                    if (ListaBTNom != null)
                        ListaBTNomSelectItem = ListaBTNom.FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                EnProceso = false;
                await Pta.MensajeAsync("Error al Cargar Datos " + ex.Message);
            }
        }

        /// <summary>
        /// Requires a design, a printer, an article and a quantity from 1 to 9999, checked in that
        /// order. The design choice is saved before the other checks, so it persists even if
        /// printing is refused.
        /// </summary>
        private async Task ImprimirCPCLClick()
        {
            if (ListaDisSelectItem != null)
            {
                Preferences.Set("DisenioEtiqueta", ListaDisSelectItem);
                //verificar si existe una impresora selecionada
                if (ListaBTSelectItem != null)
                {
                    if (IdArticulo == null || IdArticulo == "" || !int.TryParse(Cantidad, out int cant) || cant <= 0 || cant > 9999)
                    {
                        await Pta.MensajeAsync("Debe Ingresar Articulo y Cantidad");
                        return;
                    }

                    EnProceso = true;

                    // The design id is the text before the first "-". For "3 - Caja" that is "3 ",
                    // which int.Parse accepts with its surrounding whitespace as 3. A null
                    // response prints nothing and shows no message.
                    string resp = await ApiRest.CargarEtiqueta(int.Parse(ListaDisSelectItem.Split("-")[0]), IdArticulo, cant, 6);

                    EnProceso = false;

                    if (resp != null)
                    {
                        await RealizaImpresionDesdePagina(resp);
                    }
                }
                else
                {
                    await Pta.MensajeAsync("Debe seleccionar Impresora");
                }
            }
            else
            {
                await Pta.MensajeAsync("Debe Seleccionar Diseño");
            }

        }

        /// <summary>
        /// Sends already-built label text to the chosen printer and reports failure through
        /// Pta.MensajeAsync, which is also used for every refusal.
        /// </summary>
        private async Task RealizaImpresionDesdePagina(string ticketDatos)
        {
            try
            {
                if (ListaBT.Count == 0)
                {
                    await Pta.MensajeAsync("No hay ninguna impresora Bluetooth emparejada");
                    return;
                }

                if (ListaBTSelectItem == null)
                {
                    await Pta.MensajeAsync("Debe seleccionar Impresora");
                    return;
                }

                // Resolves the device from the visible name rather than the ListaBT selection. For
                // example, "2 - Printer" gives "2 ", which parses to 2 and selects ListaBT[1].
                var partes = ListaBTNomSelectItem.Split("-");
                this.ListaBTSelectItem = ListaBT[int.Parse(partes[0]) - 1];
                BluetoothAddress DireccionBTImpre = ListaBTSelectItem.DeviceAddress;
                string nDeviceAddress = DireccionBTImpre.ToString();

                if (string.IsNullOrEmpty(nDeviceAddress))
                {
                    await Pta.MensajeAsync("Debe seleccionar Impresora");
                    return;
                }

                // A fresh client is created for each print, and the field then refers to it.
                dispositivoBluetooth = new BluetoothClient();

                EnProceso = true;

                // A false result shows the connection error. EnProceso is cleared on both outcomes
                // and in the catch.
                bool BtConectado = await ImpresionBluetooth.RealizaImpresion(dispositivoBluetooth, DireccionBTImpre, ticketDatos);

                if (BtConectado)
                {
                    EnProceso = false;
                }
                else
                {
                    EnProceso = false;
                    await Pta.MensajeAsync("Error al establecer la conexión con el Dispositivo");
                }
            }
            catch (Exception ex)
            {
                EnProceso = false;
                await Pta.MensajeAsync("Error al Realizar Impresion " + ex.Message);
            }
        }
    }
}
