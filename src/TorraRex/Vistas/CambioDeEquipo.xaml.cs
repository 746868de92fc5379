/*
 * Builds the page from its XAML and gives it a fresh view model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TorraRex.VistasModelos;

namespace TorraRex.Vistas;

public partial class CambioDeEquipo : ContentPage
{

	public CambioDeEquipo()
	{
		InitializeComponent();
		// Each page instance gets its own view model, so state isn't shared.
		BindingContext = new CambioDeEquipoModelo();
	}
}
