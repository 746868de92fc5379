/*
 * Content view that, once its XAML loads, keeps LabelProceso spinning as a busy indicator.
 */
namespace TorraRex.Controles;

public partial class Procesando : ContentView
{
    public Procesando()
    {
        InitializeComponent();

        // Each full turn takes 1000 ms, updated every 16 ms. The repeat callback returning true
        // restarts it endlessly, and rotation is reset to 0 between turns.
        new Animation(v => LabelProceso.Rotation = v, 0, 360, Easing.Linear)
            .Commit(this, "rotate", 16, 1000, Easing.Linear,
                (v, c) => LabelProceso.Rotation = 0, () => true);
    }
}
