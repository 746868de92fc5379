/*
 * Builds the cell layouts for this stock-lookup page's lists and hands value loading to the page's
 * view model. Each template returns a ViewCell holding a Grid of bold labels bound by property
 * name to the row's item. Star-sized columns split each row's width in proportion to their
 * weights.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace TorraRex.Vistas;

public partial class ConsultaDeStock : ContentPage
{
    /// <summary>
    /// Casts BindingContext to the view model, so this throws if the context is null or of another
    /// type.
    /// </summary>
    private void Seteo_ValoresCargar() => ((TorraRex.VistasModelos.ConsultaDeStockModelo)BindingContext).Seteo_ValoresCargar();

    //Ningun proceso en segundo plano envia mensajes a esta pagina: no hay nada que chequear.
    private static class MensajeAccount { public static void ChequeaMsg() { } }

    //Stock por talle de la parte elegida
    private sealed class PlantillaListaTalles
    {
        /// <summary>
        /// Each call builds a new grid and new labels, so no row shares views with another.
        /// </summary>
        internal object LoadDataTemplate()
        {
            // Weights 80 and 20 give the size name 80% and the stock 20% of the inner width; at
            // 400 wide, minus 20 padding per side, that is 288 and 72.
            var grid = new Grid { Padding = new Thickness(20), ColumnDefinitions = { new ColumnDefinition(new GridLength(80, GridUnitType.Star)), new ColumnDefinition(new GridLength(20, GridUnitType.Star)) } };
            var lblDesT = new Label { FontAttributes = FontAttributes.Bold };
            lblDesT.SetBinding(Label.TextProperty, new Binding("DesT"));
            grid.Add(lblDesT, 0, 0);
            // End alignment lines up the stock figures on the right edge.
            var lblStk = new Label { HorizontalTextAlignment = TextAlignment.End, FontAttributes = FontAttributes.Bold };
            lblStk.SetBinding(Label.TextProperty, new Binding("Stk"));
            grid.Add(lblStk, 1, 0);
            return new ViewCell { View = grid };
        }
    }

    private static DataTemplate CrearPlantillaStock()
    {
        // The DataTemplate calls this lambda to build each cell the list creates.
        return new DataTemplate(() =>
        {
            var grid = new Grid { Padding = new Thickness(20) };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The four weights add to 140, so the first column gets 20/140, about 14%, and the
            // second 80/140, about 57%.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });

            // Bindings resolve by name against each row's item, so a missing property leaves that
            // label blank.
            var lblIdDep = new Label { FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(lblIdDep, 0);
            lblIdDep.SetBinding(Label.TextProperty, new Binding("IdDep", BindingMode.TwoWay));
            grid.Children.Add(lblIdDep);

            var lblDesDep = new Label { FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(lblDesDep, 1);
            lblDesDep.SetBinding(Label.TextProperty, new Binding("DesDep", BindingMode.TwoWay));
            grid.Children.Add(lblDesDep);

            var lblDesT = new Label { FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(lblDesT, 2);
            lblDesT.SetBinding(Label.TextProperty, new Binding("DesT", BindingMode.TwoWay));
            grid.Children.Add(lblDesT);

            var lblStk = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumnSpan(lblStk, 4);
            Grid.SetColumn(lblStk, 3);
            lblStk.SetBinding(Label.TextProperty, new Binding("Stk", BindingMode.TwoWay));
            grid.Children.Add(lblStk);

            return new ViewCell { View = grid };
        });
    }
}
