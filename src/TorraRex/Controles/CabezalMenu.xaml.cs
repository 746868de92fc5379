/*
 * A content view whose constructor only loads its XAML layout.
 */
using TorraRex.Servicios;

namespace TorraRex.Controles;

public partial class CabezalMenu : ContentView
{
    public CabezalMenu()
    {
        InitializeComponent();
    }
}
