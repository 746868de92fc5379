/*
 * Generic row of seven optional strings, Campo1 to Campo7, with no fixed meaning or logic.
 */
namespace TorraRex.Modelos;
public class ListaGenerica
{
    public string? Campo1 { get; set; }
    public string? Campo2 { get; set; }
    public string? Campo3 { get; set; }
    public string? Campo4{ get; set; }
    public string? Campo5{ get; set; }
    public string? Campo6{ get; set; }
    public string? Campo7 { get; set; }

}
