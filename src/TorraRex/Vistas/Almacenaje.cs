#pragma warning disable

using CommunityToolkit.Mvvm.Messaging;

namespace TorraRex.Vistas;

/// <summary>
/// Encuentra el código correspondiente a esta clase con las property Label, Button, Entry definidas en el XAML local
/// </summary>

public partial class Almacenaje : global::Microsoft.Maui.Controls.ContentPage
{
	#region Propiedades publicas
	#endregion
	#region Propiedades privadas

	////// property para definir datos
	private Modelos.ColTarea regIngreso { set; get; }
	#endregion
	#region Propiedades Riders
	
	
	#endregion
	#region Métodos publicos
	public Almacenaje(Modelos.ColTarea reg)
	{
		InitializeComponent();
		regIngreso = reg;
	
		BindingContext = new VistasModelos.AlmacenajeModelo(reg.IdDocUnif,(reg.IdTipoDocumento=="UCA" ? true: false));

		CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<VistasModelos.AlmacenajeModelo.AlmacenajeMensaje>(WeakReferenceMessenger.Default, this, (r, m) =>
		{
			switch (m.Value.Split(",")[0])
			{
				case "U":
					IngUbicacion.Focus();
					break;
				case "L":
					IngLPN.Focus();
					break;
				case "CerrarT":
					Microsoft.Maui.Storage.Preferences.Set("ActSalirTAREAS", "S");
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
