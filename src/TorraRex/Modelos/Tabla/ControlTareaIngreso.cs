/*
 * SQLite row, one per IdDocUnif, holding EntregasCross text and the UsaVencimLote flag.
 */
using static TorraRex.Servicios.BaseDato;
using TorraRex.Modelos;
using SQLite;

namespace TorraRex.Modelos;

[Table("ControlTareaIngreso")]
public class ControlTareaIngreso
{
    [PrimaryKey]
    public int IdDocUnif { get; set; }
    public string EntregasCross { get; set; }
    public bool UsaVencimLote { get; set; }
}
