/*
 * Maps the Equipo SQLite table to JSON fields, linking each device to a company and deposit by id;
 * ConsEquipo reads rows via BaseDato.ConsTabla and PosEquipo locates one in a list.
 */
using Newtonsoft.Json;
using SQLite; 
namespace TorraRex.Modelos;

[Table("Equipo")]
public class Equipo
{
    [JsonProperty(PropertyName="Id")]
    public int IdEquipo { get; set; }
    [JsonProperty(PropertyName="Desc")]
    public string? Descripcion { get; set; }
    [JsonProperty(PropertyName = "IdEmp")]
    public int IdEmpresa { get; set; }
    [JsonProperty(PropertyName = "IdDep")]
    public int IdDeposito { get; set; }

    public override string ToString()
    {
        return Descripcion!;
    }
    // Funciones

    public static List<Equipo>? ConsEquipo(string Filtro="",string Orden="")
    {
        if (Filtro != "")
        {
            Filtro = " Where " + Filtro;
        }
        if (Orden != "")
        {
            Orden = " Order by " + Orden;
        }
        return Servicios.BaseDato.ConsTabla<Equipo>("Select * From Equipo"+Filtro+Orden);
    }

    /// <summary>
    /// Scans in order and returns the index of the first IdEquipo match, so duplicates resolve to
    /// the earliest; ids [4, 7, 7] searched for 7 give 1, and a missing id gives -1.
    /// </summary>
    public static int PosEquipo(List<Equipo> lista, int IdEquipo)
    {
        int Pos = 0;
        foreach (var item in lista)
        {
            if (item.IdEquipo == IdEquipo)
            {   
                return Pos;
            }
            Pos += 1;
        }
        return -1;    
    }


}
