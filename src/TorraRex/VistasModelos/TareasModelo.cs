/*
 * Lists the pending tasks of the type given at construction and opens the page for the chosen one.
 * Cargar reloads the list from the API, and EnProceso stops a load or an open from starting while
 * another runs. On appearing, Importar reloads only the first time or when ActSalirTAREAS is 'S'.
 * For type E, a preparation zone kept in the ZonaEGRESOS preference filters the list and is passed
 * to the opened page, and ElegirZona switches between a typed zone and no zones. Selecting a row
 * opens it through the property setter.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;
using TorraRex.Vistas;

namespace TorraRex.VistasModelos
{
    public class TareasModelo : MvvmHelpers.BaseViewModel
    {
        readonly string TipoTarea;

        bool proc;
        /// <summary>
        /// Changing EnProceso also notifies Habilitar_CmdModificar, which is computed from it.
        /// </summary>
        public bool EnProceso { get => proc; set { SetProperty(ref proc, value); OnPropertyChanged(nameof(Habilitar_CmdModificar)); } }

        public bool Habilitar_CmdModificar => !EnProceso;

        ObservableCollection<ColTarea> lista;
        public ObservableCollection<ColTarea> ListaTarea { get => lista; set => SetProperty(ref lista, value); }

        ColTarea selitem;
        public ColTarea ListaTareaSelItem
        {
            get => selitem;
            set
            {
                SetProperty(ref selitem, value);
                // A non-null item opens the task; AbrirTarea sets the selection back to null at
                // the end, which passes this check without reopening.
                if (value != null) AbrirTarea(value);
            }
        }

        string txtimp;
        public string TxtBotonImp { get => txtimp; set => SetProperty(ref txtimp, value); }

        bool verop;
        public bool VerOpc { get => verop; set => SetProperty(ref verop, value); }

        string txzona;
        public string TextoZona { get => txzona; set => SetProperty(ref txzona, value); }

        Color colzona;
        public Color ColorZona { get => colzona; set => SetProperty(ref colzona, value); }

        // Zona de preparacion de Egresos ("" = sin zonas)
        string UbicZona => Preferences.Get("ZonaEGRESOS", "");
        bool ConZonas => UbicZona != "";

        public IAsyncRelayCommand ImportarCommand => new AsyncRelayCommand(Importar);
        public IAsyncRelayCommand CmdImportar_Clicked => new AsyncRelayCommand(Cargar);
        public ICommand AppearingCommand => new Command(MostrarZona);
        public ICommand CmdModificar_Clicked => new Command<ColTarea>(t => AbrirTarea(t ?? ListaTareaSelItem));
        public IAsyncRelayCommand Opciones_Click => new AsyncRelayCommand(ElegirZona);

        public TareasModelo(string tipo)
        {
            TipoTarea = tipo;
            TxtBotonImp = "Actualizar";
            // Zone options are offered only for egress tasks.
            VerOpc = tipo == "E";
            MostrarZona();
        }

        private void MostrarZona()
        {
            TextoZona = ConZonas ? "Zona: " + UbicZona : "Sin Zonas";
            ColorZona = ConZonas ? Colors.Green : Colors.Black;
        }

        private async Task ElegirZona()
        {
            string zona = "";
            // With a zone set, the option clears it; otherwise a new one is asked, and a cancelled
            // prompt or a zone containing ';' gives ''.
            if (!ConZonas)
            {
                zona = (await Pta.PedirTexto("Zona a preparar (vacio = sin zonas)") ?? "").Trim().ToUpper();
                if (zona.Contains(';')) zona = "";
            }
            Preferences.Set("ZonaEGRESOS", zona);
            MostrarZona();
            await Cargar();
        }

        // Al aparecer: la primera vez, o al volver de una tarea cerrada
        private async Task Importar()
        {
            if (ListaTarea == null || Preferences.Get("ActSalirTAREAS", "N") == "S")
                await Cargar();
        }

        private async Task Cargar()
        {
            if (EnProceso) return;
            // The reload flag is reset before loading, so one request causes one reload.
            Preferences.Set("ActSalirTAREAS", "N");
            EnProceso = true;
            // Zone filtering is asked only for type E with a zone set; a null reply gives an empty
            // list.
            var tareas = await ApiRest.ConsColTarea(0, "", false, TipoTarea, TipoTarea == "E" && ConZonas, false);
            EnProceso = false;
            ListaTarea = new ObservableCollection<ColTarea>(tareas ?? Enumerable.Empty<ColTarea>());
        }

        /// <summary>
        /// Being async void, it handles its own errors: any exception from the API or navigation is
        /// shown as a message.
        /// </summary>
        private async void AbrirTarea(ColTarea tarea)
        {
            // A null task or a running load or open is ignored.
            if (tarea == null || EnProceso) return;
            try
            {
                EnProceso = true;
                var id = tarea.IdDocUnif;
                switch (TipoTarea)
                {
                    case "I":
                        // Ingress and egress tasks are checked with the API first, and the page
                        // opens only on a non-null reply; the egress page gets the first row, or
                        // null when there is none.
                        var ingreso = await ApiRest.ControlTareaIngreso(id.ToString());
                        if (ingreso != null) await Shell.Current.Navigation.PushAsync(new IngresosDet(tarea));
                        break;
                    case "E":
                        var egreso = await ApiRest.ControlTareaEgreso(id.ToString(), ConZonas, UbicZona);
                        if (egreso != null) await Shell.Current.Navigation.PushAsync(new Egresos(tarea, egreso.FirstOrDefault(), ConZonas));
                        break;
                    case "V":
                        await Shell.Current.Navigation.PushAsync(new ListadeDatos(id, "", "1;1;1;0;0", "V", UbicZona, ConZonas, ""));
                        break;
                    case "A":
                        await Shell.Current.Navigation.PushAsync(new Almacenaje(tarea));
                        break;
                    case "C":
                        await Shell.Current.Navigation.PushAsync(new Conteos(tarea));
                        break;
                    case "T":
                        await Shell.Current.Navigation.PushAsync(new Transferencias(tarea));
                        break;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync("Error al Abrir Tarea - " + ex.Message);
            }
            finally
            {
                EnProceso = false;
                // Clearing the selection lets the same row be tapped again.
                ListaTareaSelItem = null;
            }
        }
    }
}
