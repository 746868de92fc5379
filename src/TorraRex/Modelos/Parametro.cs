/*
 * SQLite-mapped parameter row, exchanged in JSON as Id/Desc/Val, with a helper that queries the
 * Parametro table.
 */
using Newtonsoft.Json;
using SQLite;

namespace TorraRex.Modelos;

[Table("Parametro")]
public class Parametro
{
    [PrimaryKey]
    [JsonProperty(PropertyName = "Id")]
    public int IdParametro { get; set; }

    [JsonProperty(PropertyName = "Desc")]
    [MaxLength(50)]
    public string Descripcion { get; set; }

    [MaxLength(512)]
    [JsonProperty(PropertyName = "Val")]
    public string Valor { get; set; }

    /// <summary>
    /// Filtro and Orden are appended verbatim as SQL text. For example, Filtro "IdParametro = 3"
    /// yields "Select * From Parametro Where IdParametro = 3". Empty strings add no clause.
    /// </summary>
    public static List<Parametro> ConsParam(string Filtro = "", string Orden = "")
    {
        if (Filtro != "")
            Filtro = " Where " + Filtro;
        if (Orden != "")
            Orden = " Order by " + Orden;
        return Servicios.BaseDato.ConsTabla<Parametro>("Select * " +
                                                              "From Parametro" + Filtro + Orden);
    }

}
