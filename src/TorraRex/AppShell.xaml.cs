/*
 * Builds the app shell and chooses which menu items it shows. The constructor loads the XAML
 * components and then calls ConfigurarMenu. That method reads static settings on Psi: the client
 * number and UsaUbicWMS turn items on or off first, and then permission codes can only hide the
 * items still visible.
 */
using TorraRex.Servicios;
using TorraRex.Vistas;

namespace TorraRex
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because the menu items it sets are created there.
            ConfigurarMenu();
        }

        public void ConfigurarMenu()
        {
            // With no permissions, nothing changes and every item keeps its XAML visibility.
            if (Psi.Permisos is not null)
            {
                if(Psi.NroCliente == 1000)
                {
                    MenuNroSerieIngresos.IsVisible = true;
                }

                if(Psi.UsaUbicWMS == 2 && Psi.NroCliente == 913)
                {
                    MenuTorrinixControlStk.IsVisible = true;
                }

                // When UsaUbicWMS is 1, Almacenaje and Verificacion follow their flags.
                // MenuConteos and MenuEgresos are not set here and keep whatever visibility they
                // had.
                if (Psi.UsaUbicWMS == 1)
                {
                    MenuAlmacenaje.IsVisible = Psi.ManejaLPN;
                    MenuVerificacion.IsVisible = Psi.UsaVerif;
                    MenuConsultaUbicacion.IsVisible = true;
                    MenuCambioUbicacion.IsVisible = true;
                    MenuTransferencias.IsVisible = true;
                }
                else
                {
                    MenuConteos.IsVisible = false;
                    MenuEgresos.IsVisible = false;
                    MenuAlmacenaje.IsVisible = false;
                    MenuVerificacion.IsVisible = false;
                    MenuConsultaUbicacion.IsVisible = false;
                    MenuCambioUbicacion.IsVisible = false;
                }

                MenuConsultaDeStock.IsVisible = true;
                MenuImpresionEtiquetas.IsVisible = true;
                // Each check ANDs the current visibility with a permission code, so a code can
                // hide an item but never show one. On a later call, Configuracion, CambioDeEquipo
                // and Ingresos stay hidden once hidden, because nothing else sets them.
                MenuConfiguracion.IsVisible = MenuConfiguracion.IsVisible && Psi.Permisos.Contains("629") ? true : false;
                MenuCambioDeEquipo.IsVisible = MenuCambioDeEquipo.IsVisible && Psi.Permisos.Contains("644") ? true : false;                
                MenuIngresos.IsVisible = MenuIngresos.IsVisible && Psi.Permisos.Contains("630") ? true : false;
                MenuEgresos.IsVisible = MenuEgresos.IsVisible && Psi.Permisos.Contains("631") ? true : false;
                MenuAlmacenaje.IsVisible = MenuAlmacenaje.IsVisible && Psi.Permisos.Contains("632") ? true : false;
                MenuCambioUbicacion.IsVisible = MenuCambioUbicacion.IsVisible && Psi.Permisos.Contains("633") ? true : false;
                MenuVerificacion.IsVisible = MenuVerificacion.IsVisible && Psi.Permisos.Contains("621") ? true : false;
                MenuConteos.IsVisible = MenuConteos.IsVisible && Psi.Permisos.Contains("635") ? true : false;
            }
        }

        void CerrarAplicacion(System.Object sender, System.EventArgs e)
        {
            Application.Current.Quit();
        }
    }
}
