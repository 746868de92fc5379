/*
 * Runs a stock-control page that lets its view model move keyboard focus between the location,
 * article and current-stock entries through messages. On load it reads the deposit configuration
 * for the current company and deposit, and shows the location and stock fields only when UbicWms
 * equals 2.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using System.Linq;
using TorraRex.VistasModelos;
using TorraRex.Modelos;
using TorraRex.Servicios;

namespace TorraRex.Vistas;

public partial class TorrinixControlStock : ContentPage
{
	public TorrinixControlStock()
	{
		InitializeComponent();
		
		BindingContext = new TorrinixControlStockModelo();
		// Each message carries a one-letter code, and values other than "U", "A" or "S" leave
		// focus unchanged.
		WeakReferenceMessenger.Default.Register<TorrinixControlStockModelo.TorrinixStkControlMensaje>(this, (r, m) =>
		{
			switch (m.Value)
			{
				case "U":
					IngUbicacion.Focus();
					break;

				case "A":
					IngArticulo.Focus();
					break;
				case "S":
					IngStkActual.Focus();
					break;
			}
		
		});
		this.Loaded += Iniciar;
	}
	
	private void Iniciar(object sender, EventArgs e)
	{
		// Only the first returned row is read, so the query must return at least one row.
		var ConfiguracionDep = DepEmpresa.ConsDepEmp("IdEmpresa = " + Psi.IdEmpresa.ToString() + " And IdDeposito = " + Psi.IdDeposito.ToString(), "");

		IngUbicacion.IsEnabled = ConfiguracionDep.ElementAt(0).UbicWms == 2;
		IngStkActual.IsEnabled = ConfiguracionDep.ElementAt(0).UbicWms == 2;
		lblUbic.IsVisible = ConfiguracionDep.ElementAt(0).UbicWms == 2;
		lblIdUbic.IsVisible = ConfiguracionDep.ElementAt(0).UbicWms == 2;

		IngUbicacion.Text = "";
		IngArticulo.Text = "";

		// Focus starts on location when those fields are active, otherwise on article.
		if (ConfiguracionDep.ElementAt(0).UbicWms == 2)
		{
			IngUbicacion.Focus();
		}
		else
		{
			IngArticulo.Focus();
		}
	}
}
