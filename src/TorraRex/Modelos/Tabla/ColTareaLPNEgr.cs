/*
 * SQLite row keyed by IdDocumento, with decimal read and verified quantities for an article and
 * LPN.
 */
using TorraRex.Modelos;
using static TorraRex.Servicios.BaseDato;
using SQLite;

namespace TorraRex.Modelos;

[Table("ColTareaLPNEgr")]
public class ColTareaLPNEgr
{
    [PrimaryKey]
    public int IdDocumento { get; set; }
    public decimal Lectura { get; set; }
    public decimal Verificado { get; set; }
    public string IdArticulo { get; set; }
    public string IdLPN { get; set; }
    public short EstadoLPN { get; set; }
}
