/*
 * Pairs a design id with a required description, which ToString returns.
 */
namespace TorraRex.Modelos;

public class Disenio
{
    public int IdDis { get; set; }
    public required string Desc { get; set; }
    public override string ToString()
    {
        return Desc;
    }
}
