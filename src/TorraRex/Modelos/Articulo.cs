/*
 * Plain property bag for an article row: a deposit id, an article id, several description and code
 * strings, a double Stk, a string Pre and an int Ori, with no logic.
 */
namespace TorraRex.Modelos;
public class Articulo
{
    public int IdDep { get; set; }
    public string? IdArt { get; set; }
    public string? Des { get; set; }
    public string? DesArt { get; set; }
    public string? DesA { get; set; }
    public string? CodA { get; set; }
    public string? DesT { get; set; }
    public string? CodT { get; set; }
    public double Stk { get; set; }
    public string? Pre { get; set; }
    public string? DesDep { get; set; }
    public int Ori { get; set; }

}
