/*
 * Takes the task type from the last character of the current Shell route, builds the page's view
 * model with it, and reloads the tasks through ImportarCommand each time the page appears.
 */
using CommunityToolkit.Maui.Behaviors;
using TorraRex.Modelos;
using TorraRex.Utilidades;
using TorraRex.VistasModelos;

namespace TorraRex.Vistas;

public partial class Tareas : ContentPage
{

	TareasModelo viewModel;
    string TipoTarea;
    public Tareas()
    {
        InitializeComponent();
        var route = Shell.Current.CurrentState.Location.OriginalString;
        // A route ending in "E" gives the type "E".
        TipoTarea = route.Substring(route.Length - 1, 1);       
        BindingContext = new TareasModelo(TipoTarea);
        
        viewModel = BindingContext as TareasModelo;
        
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (viewModel is not null)
            viewModel.ImportarCommand.ExecuteAsync("");
    }

}
