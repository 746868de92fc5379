// Stands in for the device's camera barcode scanner view (MyCamBarcodeScanner in NroSerieIngreso.xaml): a View whose
// Result holds the last text read; the console host's `scan NAME TEXT` sets it, and every read raises PropertyChanged("Result").
using Microsoft.Maui.Controls;

namespace Maui.Camara
{
    public class CamaraScanner : View
    {
        public string Result { get => Get<string>(); set { if (!Set(value)) OnPropertyChanged(); } }
    }
}
