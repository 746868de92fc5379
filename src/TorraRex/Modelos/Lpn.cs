/*
 * Lpn pairs an identifier with a key. CambiarUbic holds one location-change line, and its computed
 * properties feed the list view without being sent as JSON.
 */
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
    //Nombres que muestra la lista de CambioUbicacion.xaml (no se envian al servidor)
    [Newtonsoft.Json.JsonIgnore] public string UbicDe => UbicD;
    /// <summary>
    /// With Tipo "L", Artic holds an LPN: it shows under LpnE and Articulo stays blank. Any other
    /// Tipo shows it as an article.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public string Articulo => Tipo == "L" ? "" : Artic;
    [Newtonsoft.Json.JsonIgnore] public string LpnE => Tipo == "L" ? Artic : "";
    [Newtonsoft.Json.JsonIgnore] public string Lectura => Cant;
    
}
