/*
 * A content view whose constructor only loads its XAML layout.
 */
namespace TorraRex.Controles;

public partial class PieMenu : ContentView
{
    public PieMenu()
    {
        InitializeComponent();
    }
}
