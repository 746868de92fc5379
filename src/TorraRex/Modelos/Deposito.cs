/*
 * Maps the Deposito SQLite table, keyed by IdDeposito, to JSON fields, and queries it through
 * BaseDato.ConsTabla, which returns null when the connection or query fails.
 */
using Newtonsoft.Json;
using SQLite;

namespace TorraRex.Modelos;

[Table("Deposito")]
public class Deposito
{
    [PrimaryKey, JsonProperty(PropertyName = "Id")]
    public int IdDeposito { get; set; }
    [JsonProperty(PropertyName = "Desc")]
    public string? Descripcion { get; set; }
    [JsonProperty(PropertyName = "IdTienda")]
    public int IdTienda { get; set; }
    public override string ToString()
    {
        // Lists and pickers that call ToString show the description; a null Descripcion yields
        // null here.
        return Descripcion!;
    }
    
    // Funciones
    public static List<Deposito>? ConsDeposito(string Filtro="",string Orden="")
    {
        // With both arguments empty the query is "Select * From Deposito", returning every row in
        // storage order.
        if (Filtro != "")
        {
            Filtro = " Where " + Filtro;
        }
        if (Orden != "")
        {
            Orden = " Order by " + Orden;
        }
        return Servicios.BaseDato.ConsTabla<Deposito>("Select * From Deposito"+Filtro+Orden);
    }
}
