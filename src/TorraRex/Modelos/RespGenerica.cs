/*
 * Minimal id and description pair with no behaviour.
 */
namespace TorraRex.Modelos;
public class RespGenerica
{
    public int Id { get; set; }
    public string? Desc { get; set; }
}
