/*
 * Drives a storage or location-change task page: the view model gets the task's document id and
 * whether its type is "UCA", and its messages move focus or close the page. On load, the title and
 * the close button follow that same check.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace TorraRex.Vistas;

public partial class Almacenaje : ContentPage
{
	#region Propiedades privadas

	////// property para definir datos
	private Modelos.ColTarea regIngreso { set; get; }
	#endregion
	#region Métodos publicos
	public Almacenaje(Modelos.ColTarea reg)
	{
		InitializeComponent();
		regIngreso = reg;
	
		BindingContext = new VistasModelos.AlmacenajeModelo(reg.IdDocUnif, reg.IdTipoDocumento == "UCA");

		WeakReferenceMessenger.Default.Register<VistasModelos.AlmacenajeModelo.AlmacenajeMensaje>(this, (r, m) =>
		{
			// Only the text before the first comma picks the action, e.g. "L,123" focuses IngLPN;
			// unknown keys do nothing.
			switch (m.Value.Split(",")[0])
			{
				case "U":
					IngUbicacion.Focus();
					break;
				case "L":
					IngLPN.Focus();
					break;
				case "CerrarT":
					Preferences.Set("ActSalirTAREAS", "S");
					// Pops only when this page is on top, so a late message never pops another
					// page.
					if (Navigation.NavigationStack.LastOrDefault() == this) Navigation.PopAsync();
					break;
			}
		});

		this.Loaded += Iniciar;
	}

	//Cargar Datos por pantalla
	void Iniciar(object sender, EventArgs e)
	{
		if (regIngreso.IdTipoDocumento == "UCA")
		{
			LblTarea.Text = "Cambio de Ubicacion";
			cmdCerrarTarea.IsEnabled = true;
		} else
		{
			LblTarea.Text = "Almacenaje";
			cmdCerrarTarea.IsEnabled = false;
		}
		IngUbicacion.Focus();
	}
	#endregion
}
