/*
 * Groups an article id and description with an image string and a MAUI ImageSource.
 */
namespace TorraRex.Modelos
{
    public class Imagen
    {
        public string? Art { get; set; }
        public string? Des { get; set; }
        public string? Ima { get; set; }
        public ImageSource? ImagenArch { get; set; }
    }
}
