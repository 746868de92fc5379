/*
 * Captures a physical stock count for one article. The user enters a location, then an article
 * looked up in the API, then the real quantity, which is sent as an ActualizarStock adjustment.
 * Each step moves focus by sending a TorrinixStkControlMensaje with U, A or S, and RegistroActual
 * holds the looked-up article between lookup and save. After saving, whatever the reply, the
 * screen returns to the article step and keeps the location.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using TorraRex.Modelos;
using TorraRex.Servicios;
using TorraRex.Utilidades;

namespace TorraRex.VistasModelos
{
    public class TorrinixControlStockModelo : MvvmHelpers.BaseViewModel
    {
        bool proc;
        public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }

        string ubic;
        public string Ubicacion { get => ubic; set => SetProperty(ref ubic, value); }

        string art;
        public string Articulo { get => art; set => SetProperty(ref art, value); }

        string stk;
        public string Stock { get => stk; set => SetProperty(ref stk, value); }

        bool verd;
        public bool VerDatos { get => verd; set => SetProperty(ref verd, value); }

        /// <summary>
        /// Set only by a successful article lookup; GrabarAjuste refuses to save while it is null.
        /// </summary>
        TorrinixArticulo reg;
        public TorrinixArticulo RegistroActual { get => reg; set => SetProperty(ref reg, value); }

        public IAsyncRelayCommand UbicacionEnter => new AsyncRelayCommand(IrUbicacion);
        public IAsyncRelayCommand ArticuloEnter => new AsyncRelayCommand(IrArticulo);
        public IAsyncRelayCommand StockEnter => new AsyncRelayCommand(GrabarAjuste);

        private async Task IrUbicacion()
        {
            if (string.IsNullOrWhiteSpace(Ubicacion))
            {
                await Pta.MensajeAsync("Debe Ingresar la Ubicacion");
                WeakReferenceMessenger.Default.Send(new TorrinixStkControlMensaje("U"));
                return;
            }
            // The location is only normalized here, not checked with the API.
            Ubicacion = Ubicacion.Trim().ToUpper();
            WeakReferenceMessenger.Default.Send(new TorrinixStkControlMensaje("A"));
        }

        private async Task IrArticulo()
        {
            if (string.IsNullOrWhiteSpace(Articulo))
            {
                await Pta.MensajeAsync("Debe Ingresar el Articulo");
                WeakReferenceMessenger.Default.Send(new TorrinixStkControlMensaje("A"));
                return;
            }
            // When Psi.UsaUbicWMS is 2 a location is mandatory; otherwise an empty one is sent as
            // ''.
            if (Psi.UsaUbicWMS == 2 && string.IsNullOrWhiteSpace(Ubicacion))
            {
                await Pta.MensajeAsync("Debe Ingresar la Ubicacion");
                WeakReferenceMessenger.Default.Send(new TorrinixStkControlMensaje("U"));
                return;
            }
            EnProceso = true;
            // The article code is trimmed but not uppercased before the lookup.
            var r = await ApiRest.ConsTorrinixArt(Psi.IdEmpresa, Psi.IdDeposito, Articulo.Trim(), Ubicacion ?? "");
            EnProceso = false;
            // A null reply clears the article and hides the data panel.
            if (r == null)
            {
                Articulo = "";
                VerDatos = false;
                RegistroActual = null;
                WeakReferenceMessenger.Default.Send(new TorrinixStkControlMensaje("A"));
                return;
            }
            RegistroActual = r.First();
            VerDatos = true;
            // Stock is cleared so a quantity typed for a previous article is not carried over.
            Stock = "";
            WeakReferenceMessenger.Default.Send(new TorrinixStkControlMensaje("S"));
        }

        private async Task GrabarAjuste()
        {
            if (RegistroActual == null)
            {
                await Pta.MensajeAsync("Debe Ingresar el Articulo");
                WeakReferenceMessenger.Default.Send(new TorrinixStkControlMensaje("A"));
                return;
            }
            // Only a whole number of zero or more passes; '5' is accepted, while '-1' or '2.5'
            // clear the field.
            if (!int.TryParse(Stock, out int cant) || cant < 0)
            {
                await Pta.MensajeAsync("Stock No Valido");
                Stock = "";
                WeakReferenceMessenger.Default.Send(new TorrinixStkControlMensaje("S"));
                return;
            }
            var ajuste = new ActualizarStock { IdEmp = Psi.IdEmpresa, IdDep = Psi.IdDeposito, IdEquipo = Psi.IdEquipo, IdArt = RegistroActual.Id, StkReal = cant, IdUsuario = Psi.UsuActual };
            EnProceso = true;
            string resp = await ApiRest.TorrinixGrabarAjuste(ajuste);
            EnProceso = false;
            // The server's text is shown as returned, a null or empty reply shows a generic error,
            // and the form resets either way.
            await Pta.MensajeAsync(string.IsNullOrEmpty(resp) ? "Error al Grabar Ajuste" : resp);
            Articulo = "";
            Stock = "";
            VerDatos = false;
            RegistroActual = null;
            WeakReferenceMessenger.Default.Send(new TorrinixStkControlMensaje("A"));
        }

        public class TorrinixStkControlMensaje : ValueChangedMessage<string>
        {
            public TorrinixStkControlMensaje(string value) : base(value)
            {
            }
        }
    }
}
