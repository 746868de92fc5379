/*
 * Maps the DepEmpresa SQLite table and its JSON field names, and reads rows through
 * BaseDato.ConsTabla by appending optional where and order text to a fixed SELECT.
 */
using Newtonsoft.Json;
using SQLite;

namespace TorraRex.Modelos;

[Table("DepEmpresa")]
public class DepEmpresa
{
    /// <summary>
    /// JSON uses short names, so a payload field IdDep is read into IdDeposito and IdEmp into
    /// IdEmpresa.
    /// </summary>
    [JsonProperty(PropertyName = "IdDep")]
    public int IdDeposito { get; set; }
    [JsonProperty(PropertyName = "IdEmp")]
    public int IdEmpresa { get; set; }
    [JsonProperty(PropertyName = "Desc")]
    public string? Descripcion { get; set; }
    [JsonProperty(PropertyName = "UbicWms")]
    public int UbicWms { get; set; }

    // funciones
    public static List<DepEmpresa>? ConsDepEmp(string Filtro = "", string Orden = "")
    {
        // Callers pass only the condition text, for example Filtro "IdEmpresa = 1" gives "Select *
        // From DepEmpresa Where IdEmpresa = 1"; empty adds nothing.
        if (Filtro != "")
        {
            Filtro = " Where " + Filtro;
        }
        if (Orden != "")
        {
            Orden = " Order by " + Orden;
        }
        return Servicios.BaseDato.ConsTabla<DepEmpresa>("Select * From DepEmpresa" + Filtro + Orden);
    }
}
