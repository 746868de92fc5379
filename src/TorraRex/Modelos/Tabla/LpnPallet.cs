/*
 * SQLite row keyed by Id that stores an LpnPll value with its Ubicacion.
 */
using TorraRex.Modelos;
using static TorraRex.Servicios.BaseDato;
using SQLite;

namespace TorraRex.Modelos;

[Table("LpnPallet")]
public class LpnPallet
{
    [PrimaryKey]
    public int Id { get; set; }
    public string LpnPll { get; set; }
    public string Ubicacion { get; set; }
}
