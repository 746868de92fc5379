/*
 * Builds its view model from the constructor arguments, loads the list each time the page appears,
 * and closes the page when a message whose first comma-separated field is "Salir" arrives while
 * this page is on top of the navigation stack.
 */
using System;
using CommunityToolkit.Mvvm.Messaging;
using TorraRex.Vistas;
using static TorraRex.VistasModelos.ListadeDatosModelo;
using TorraRex.VistasModelos;

namespace TorraRex.Vistas;

public partial class ListadeDatos : ContentPage
{

    private readonly ListadeDatosModelo viewModel;

    public ListadeDatos(int idDocUnif, string lpn, string verCampos, string tipolst, string ubicZona, bool conZonas, string ubicacion)
    {
        InitializeComponent();

        BindingContext = new ListadeDatosModelo(idDocUnif, lpn, verCampos, tipolst, ubicZona, conZonas, ubicacion);

        viewModel = BindingContext as ListadeDatosModelo;

        WeakReferenceMessenger.Default.Register<ListadeDatosModelo.ListadeDatosMensaje>(this, async (r, m) =>
        {
            var Recibido = m.Value.Split(",");
            // The top-of-stack check keeps the message from popping a different page pushed above
            // this one.
            if (Recibido[0] == "Salir" && Navigation.NavigationStack.LastOrDefault() == this)
            {
                await Navigation.PopAsync();
            }
        });
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, including return from pushed pages, and is not awaited.
        viewModel?.CargoAlInicioLst.ExecuteAsync("");
    }


}//Fin de la clase
