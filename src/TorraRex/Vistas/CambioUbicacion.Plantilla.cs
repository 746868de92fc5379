/*
 * Builds in code the view for one list row: a single-row grid with seven fixed-width columns, each
 * holding a label bound to one property of the row's data. LoadDataTemplate lays out the columns,
 * calls AddBoundLabel once per column, then returns the grid wrapped in a stack inside a
 * ContentView.
 */
using TorraRex.Modelos;

namespace TorraRex.Vistas;

public partial class CambioUbicacion : ContentPage
{
    private sealed partial class PlantillaListaGrabar
    {
        internal object LoadDataTemplate()
        {
            Grid grid = new Grid();
            grid.Padding = new Thickness(7.0);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Widths pair by index with the column numbers given to AddBoundLabel below; they sum
            // to 35+180+60+100+100+120+110 = 705 units, plus 7 of padding on each side.
            foreach (double width in new[] { 35.0, 180.0, 60.0, 100.0, 100.0, 120.0, 110.0 })
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width) });
            }

            AddBoundLabel(grid, 0, "Tipo", false);
            AddBoundLabel(grid, 1, "Artic", false);
            AddBoundLabel(grid, 2, "Cant", true);
            AddBoundLabel(grid, 3, "Venc", true);
            AddBoundLabel(grid, 4, "Lote", false);
            AddBoundLabel(grid, 5, "UbicD", false);
            AddBoundLabel(grid, 6, "UbicA", false);

            VerticalStackLayout verticalStackLayout = new VerticalStackLayout();
            verticalStackLayout.Children.Add(grid);
            ContentView contentView = new ContentView();
            contentView.Content = verticalStackLayout;
            return contentView;
        }

        private static void AddBoundLabel(Grid grid, int column, string path, bool centered)
        {
            Label label = new Label();
            Grid.SetColumn(label, column);
            if (centered)
            {
                label.HorizontalTextAlignment = TextAlignment.Center;
            }
            // The path is resolved against the binding context the row inherits, so a property
            // name the item lacks leaves the label empty rather than throwing.
            label.SetBinding(Label.TextProperty, new Binding(path, BindingMode.TwoWay));
            grid.Children.Add(label);
        }
    }
}
