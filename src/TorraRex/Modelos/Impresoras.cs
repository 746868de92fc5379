/*
 * Describes one printer by id, language, address and name, all as plain strings.
 */
namespace TorraRex.Modelos;

public class Impresoras
{
    public int Id {get;set;}
    public string? LenguajeImpresora { get; set; }
    public string? DireccionImpresora { get; set; }
    public string? NombreImpresora { get; set; }
}
