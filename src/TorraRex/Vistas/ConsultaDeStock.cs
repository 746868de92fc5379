/*
 * Builds a stock-lookup page in code and binds its controls to a ConsultaDeStockModelo set as the
 * BindingContext. The constructor builds the controls, then assigns the model, then loads saved
 * settings. Each time the page appears, it checks for a message that a background process ended.
 */
using TorraRex.VistasModelos;

using TorraRex.Utilidades;
using CommunityToolkit.Maui.Behaviors;

namespace TorraRex.Vistas;

public partial class ConsultaDeStock : ContentPage
{
	/// <summary>
	/// These fields hold the controls that InitializeComponent creates, and their values flow
	/// through bindings.
	/// </summary>
	private Frame Seteo;
	private Switch swReservado;
	private Switch swSeniado;
	private Switch swPendiente;
	private Switch swStkLocal;
	private Entry IngArticulo;
	private Label RegActDes;
	private Label RegActPre;
	private Grid GridImagen;
	private Image RegActImg;
	private Button cmdArticulo;
	private Button cmdStock;
	private VerticalStackLayout TabArticulo;
	private ListView ListVStock;
	private VerticalStackLayout TabStock;
	private Button cmdMenos;
	private Button cmdMas;
	private ListView ListVTalles;
	private ActivityIndicator EnProceso;

	public ConsultaDeStock()
	{
		InitializeComponent();
		// The bindings created above resolve once this context is assigned.
		BindingContext = new ConsultaDeStockModelo();

		//Carga los valores del seteo que se encuentran almacenados en el Preferens del dispositivo.
		Seteo_ValoresCargar();
	}

	//Metodo que se ejecuta cada vez que se activa la pagina.
	protected override void OnAppearing()
	{
		base.OnAppearing();

		//Chequea si llego un mensaje account para indicar que termino el proceso en segundo plano
		MensajeAccount.ChequeaMsg();
	}

	//Arma los controles de la pagina.
	private void InitializeComponent()
	{
		double tamanioMedio = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
		Color barraFondoColor = (Color)Application.Current.Resources["BarraFondoColor"];

		Title = "Consulta de Stock";

		//Boton de la barra que muestra el seteo
		var botonSeteo = new ToolbarItem
		{
			IconImageSource = new FontImageSource
			{
				FontFamily = "FAS",
				Glyph = "\uF142",
				Color = Colors.Black,
				Size = 18d
			}
		};
		botonSeteo.SetBinding(MenuItem.CommandProperty, new Binding("Seteo_Click"));
		ToolbarItems.Add(botonSeteo);

		var contenedor = new VerticalStackLayout();

		//Seteo de la consulta
		Seteo = new Frame
		{
			Margin = new Thickness(5d),
			BorderColor = Colors.Black,
			BackgroundColor = barraFondoColor
		};
		Seteo.SetBinding(VisualElement.IsVisibleProperty, new Binding("VerSeteo", BindingMode.TwoWay));

		var gridSeteo = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(GridLength.Auto)
			},
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto)
			}
		};

		Label EtiquetaSeteo(string texto) => new Label
		{
			Text = texto,
			FontSize = tamanioMedio,
			VerticalOptions = LayoutOptions.Center
		};

		gridSeteo.Add(EtiquetaSeteo("Reservado"), 0, 0);
		swReservado = new Switch { IsEnabled = true };
		swReservado.SetBinding(Switch.IsToggledProperty, new Binding("EncReservado", BindingMode.TwoWay));
		gridSeteo.Add(swReservado, 1, 0);

		gridSeteo.Add(EtiquetaSeteo("Seniado"), 2, 0);
		swSeniado = new Switch { IsEnabled = true };
		swSeniado.SetBinding(Switch.IsToggledProperty, new Binding("EncSeniado", BindingMode.TwoWay));
		gridSeteo.Add(swSeniado, 3, 0);

		gridSeteo.Add(EtiquetaSeteo("Pendiente"), 0, 1);
		swPendiente = new Switch { IsEnabled = true };
		swPendiente.SetBinding(Switch.IsToggledProperty, new Binding("EncPendiente", BindingMode.TwoWay));
		gridSeteo.Add(swPendiente, 1, 1);

		gridSeteo.Add(EtiquetaSeteo("Stock Local"), 2, 1);
		swStkLocal = new Switch();
		swStkLocal.SetBinding(VisualElement.IsEnabledProperty, new Binding("HabStkLocal", BindingMode.TwoWay));
		swStkLocal.SetBinding(Switch.IsToggledProperty, new Binding("EncStkLocal", BindingMode.TwoWay));
		gridSeteo.Add(swStkLocal, 3, 1);

		Seteo.Content = gridSeteo;
		contenedor.Children.Add(Seteo);

		//Ingreso del articulo
		IngArticulo = new Entry
		{
			FontSize = tamanioMedio,
			Placeholder = "Articulo",
			TextTransform = TextTransform.Uppercase,
			IsSpellCheckEnabled = false
		};
		IngArticulo.SetBinding(Entry.TextProperty, new Binding("Articulo", BindingMode.TwoWay));
		IngArticulo.SetBinding(Entry.ReturnCommandProperty, new Binding("ArticuloEnter"));
		contenedor.Children.Add(IngArticulo);

		var artOriginal = new Label
		{
			Margin = new Thickness(10d),
			FontSize = tamanioMedio
		};
		artOriginal.SetBinding(Label.TextProperty, new Binding("ArtOriginal", BindingMode.TwoWay));
		contenedor.Children.Add(artOriginal);

		RegActDes = new Label
		{
			Margin = new Thickness(10d),
			FontSize = tamanioMedio,
			FontAttributes = FontAttributes.Bold
		};
		RegActDes.SetBinding(Label.TextProperty, new Binding("ArtDesc", BindingMode.TwoWay));
		contenedor.Children.Add(RegActDes);

		//Precio del articulo
		var gridPrecio = new Grid
		{
			Margin = new Thickness(10d),
			ColumnSpacing = 10d,
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto)
			}
		};
		gridPrecio.Add(new Label { FontSize = tamanioMedio, Text = "Precio:" }, 0, 0);
		RegActPre = new Label { FontSize = tamanioMedio };
		RegActPre.SetBinding(Label.TextProperty, new Binding("ArtPrec", BindingMode.TwoWay));
		gridPrecio.Add(RegActPre, 1, 0);
		contenedor.Children.Add(gridPrecio);

		//Imagen del articulo
		GridImagen = new Grid
		{
			RowDefinitions = { new RowDefinition(new GridLength(170d)) }
		};
		GridImagen.SetBinding(VisualElement.IsVisibleProperty, new Binding("GridImagen", BindingMode.TwoWay));
		RegActImg = new Image { Aspect = Aspect.AspectFit };
		RegActImg.SetBinding(Image.SourceProperty, new Binding("ImagenAct", BindingMode.TwoWay));
		GridImagen.Add(RegActImg, 0, 0);
		contenedor.Children.Add(GridImagen);

		//Botones para cambiar entre las solapas
		var gridBotones = new Grid
		{
			ColumnSpacing = 130d,
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto)
			}
		};

		cmdArticulo = new Button
		{
			Text = "Articulo",
			FontSize = tamanioMedio,
			Margin = new Thickness(5d),
			IsVisible = true
		};
		cmdArticulo.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColArt", BindingMode.TwoWay));
		cmdArticulo.SetBinding(Button.CommandProperty, new Binding("BotonArt_Click"));
		gridBotones.Add(cmdArticulo, 0, 0);

		cmdStock = new Button
		{
			Text = "  Stock ",
			FontSize = tamanioMedio
		};
		cmdStock.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColStk", BindingMode.TwoWay));
		cmdStock.SetBinding(VisualElement.IsVisibleProperty, new Binding("VerBotonStk", BindingMode.TwoWay));
		cmdStock.SetBinding(Button.CommandProperty, new Binding("BotonStk_Click"));
		Grid.SetColumnSpan(cmdStock, 2);
		gridBotones.Add(cmdStock, 1, 0);
		contenedor.Children.Add(gridBotones);

		//Solapa de stock por deposito
		TabArticulo = new VerticalStackLayout();
		TabArticulo.SetBinding(VisualElement.IsVisibleProperty, new Binding("VerTabArt", BindingMode.TwoWay));
		TabArticulo.Children.Add(new Label
		{
			HorizontalOptions = LayoutOptions.Center,
			FontSize = tamanioMedio,
			Margin = new Thickness(10d),
			BackgroundColor = barraFondoColor,
			FontAttributes = FontAttributes.Bold,
			Text = "Stock por Deposito"
		});
		ListVStock = new ListView
		{
			ItemTemplate = CrearPlantillaStock()
		};
		ListVStock.SetBinding(ListView.ItemsSourceProperty, new Binding("ListaStockSource", BindingMode.TwoWay));
		TabArticulo.Children.Add(ListVStock);
		contenedor.Children.Add(TabArticulo);

		//Solapa de stock por talles
		TabStock = new VerticalStackLayout();
		TabStock.SetBinding(VisualElement.IsVisibleProperty, new Binding("VerTabStk", BindingMode.TwoWay));

		var gridPartes = new Grid
		{
			Padding = new Thickness(15d),
			RowDefinitions = { new RowDefinition(GridLength.Auto) },
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(50d, GridUnitType.Star)),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto)
			}
		};

		cmdMenos = new Button
		{
			Text = "<<",
			FontSize = tamanioMedio,
			HorizontalOptions = LayoutOptions.Start
		};
		cmdMenos.SetBinding(Button.CommandProperty, new Binding("Menos_Click"));
		gridPartes.Children.Add(cmdMenos);

		var listaPartes = new Picker
		{
			FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker)),
			FontAttributes = FontAttributes.Bold,
			HorizontalOptions = LayoutOptions.Center
		};
		listaPartes.SetBinding(Picker.SelectedItemProperty, new Binding("ListaPartesSelectItem"));
		listaPartes.SetBinding(Picker.ItemsSourceProperty, new Binding("ListaPartesSource"));
		var cambioParte = new EventToCommandBehavior { EventName = "SelectedIndexChanged" };
		cambioParte.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ListaPartesSelecIndexChagCommand"));
		listaPartes.Behaviors.Add(cambioParte);
		gridPartes.Children.Add(listaPartes);

		cmdMas = new Button
		{
			Text = ">>",
			FontSize = tamanioMedio,
			HorizontalOptions = LayoutOptions.End
		};
		cmdMas.SetBinding(Button.CommandProperty, new Binding("Mas_Click"));
		gridPartes.Children.Add(cmdMas);
		TabStock.Children.Add(gridPartes);

		ListVTalles = new ListView
		{
			ItemTemplate = new DataTemplate(new PlantillaListaTalles().LoadDataTemplate)
		};
		ListVTalles.SetBinding(ListView.ItemsSourceProperty, new Binding("ListaTallesSource"));
		TabStock.Children.Add(ListVTalles);
		contenedor.Children.Add(TabStock);

		//Indicador de proceso en curso
		EnProceso = new ActivityIndicator();
		EnProceso.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("EnProceso", BindingMode.TwoWay));
		EnProceso.SetBinding(VisualElement.IsVisibleProperty, new Binding("EnProceso", BindingMode.TwoWay));
		contenedor.Children.Add(EnProceso);

		Content = new ScrollView { Content = contenedor };
	}

}
