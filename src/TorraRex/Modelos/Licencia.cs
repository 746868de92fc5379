/*
 * Plain license record with an Id, a description and its content text.
 */
using TorraRex.Servicios;

namespace TorraRex.Modelos;

public class Licencia
{
    public string Id { get; set; }
    public string Descripcion { get; set; }
    public string Contenido { get; set; }
}
