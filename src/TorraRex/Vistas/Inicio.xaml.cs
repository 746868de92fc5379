/*
 * Uses an InicioModelo as binding context and focuses IngTarea when the page loads and whenever
 * the view model sends "T".
 */
using CommunityToolkit.Mvvm.Messaging;
using TorraRex.VistasModelos;

namespace TorraRex.Vistas;

public partial class Inicio : ContentPage
{
	public Inicio()
	{
		InitializeComponent( );

		BindingContext = new InicioModelo( );

		// The weak-reference messenger does not keep this page alive.
		WeakReferenceMessenger.Default.Register<InicioModelo.InicioMensaje>(this, ( r, m ) =>
		{
			if ( m.Value == "T" )
			{
				IngTarea.Focus( );
			}
		} );
		Loaded += Iniciar;
	}

	private void Iniciar( object sender, EventArgs e )
	{
		IngTarea.Focus( );
	}
}
