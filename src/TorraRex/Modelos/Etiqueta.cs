/*
 * Holds label text to print; TextoImp must be set at creation.
 */
namespace TorraRex.Modelos
{
    public class Etiqueta
    {
        public required string TextoImp { get; set; }
    }
}
