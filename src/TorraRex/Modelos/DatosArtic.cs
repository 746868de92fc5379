/*
 * Property bag pairing an article id and description with two boolean flags, three integer
 * counters and a Resp string.
 */
namespace TorraRex.Modelos;
public class DatosArtic
{
    public string? Art { get; set; }
    public string? Des { get; set; }
    public bool Vencim { get; set; }
    public bool Grabo { get; set; }
    public int RegGrabados { get; set; }
    public string? Resp { get; set; }
    public int Pendientes { get; set; }
    
    public int Lecturas {get;set;}

}
