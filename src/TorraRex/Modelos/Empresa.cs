/*
 * Maps the Empresa SQLite table, keyed by IdEmpresa, to JSON fields; ConsEmpresa builds a SELECT
 * with optional where and order text, and PosEmpresa finds a company's index in a loaded list.
 */
using Newtonsoft.Json;
using SQLite; 
namespace TorraRex.Modelos;

[Table("Empresa")]
public class Empresa
{
    [PrimaryKey, JsonProperty(PropertyName = "Id")]
    public int IdEmpresa { get; set; } 
    [JsonProperty(PropertyName = "Desc")]
    public string? Descripcion { get; set; } 

    public override string ToString()
    {
        return Descripcion!;
    }

    // Funciones

    public static List<Empresa>? ConsEmpresa(string Filtro="",string Orden="")
    {
        if (Filtro != "")
        {
            Filtro = " Where " + Filtro;
        }
        if (Orden != "")
        {
            Orden = " Order by " + Orden;
        }
        return Servicios.BaseDato.ConsTabla<Empresa>("Select * From Empresa"+Filtro+Orden);
    }

    /// <summary>
    /// Returns the zero-based index of the first match, or -1 when absent; ids [5, 8, 3] searched
    /// for 8 give 1.
    /// </summary>
    public static int PosEmpresa(List<Empresa> lista, int IdEmpresa)
    {
        int Pos = 0;
        foreach (var item in lista)
        {
            if (item.IdEmpresa == IdEmpresa)
            {   
                return Pos;
            }
            Pos += 1;
        }
        return -1;    
    }

}
