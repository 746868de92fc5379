using SQLite;
using static TorraRex.Servicios.BaseDato;
using System.IO.Compression;

namespace TorraRex.Modelos;
public class Lpn
{
    public string IdLpn { get; set; }
    public string Clave { get; set; }

}

public class CambiarUbic
{
    public string Tipo { get; set; }
    public string Artic { get; set; }
    public string Cant { get; set; }
    public string Venc { get; set; }
    public string Lote { get; set; }
    public string UbicD { get; set; }
    public string UbicA { get; set; }
    
}
