/*
 * Printer-language record. Lenguage and Nombre are required, so every initializer must set both.
 */
namespace TorraRex.Modelos;

internal class LenguajeImpresora
{
    public int Id { get; set; }
    public required string Lenguage { get; set; }
    public required string Nombre { get; set; }
}
