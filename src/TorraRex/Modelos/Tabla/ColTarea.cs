/*
 * SQLite-mapped row of the ColTarea table, one per IdDocUnif. ColTareaDet rows have a field of the
 * same name, which ties detail lines to a task.
 */
using TorraRex.Modelos;
using static TorraRex.Servicios.BaseDato;
using SQLite;

namespace TorraRex.Modelos;

[Table("ColTarea")]
public class ColTarea
{
    /// <summary>
    /// The primary key has no AutoIncrement, so the caller must supply a unique IdDocUnif for each
    /// row.
    /// </summary>
    [PrimaryKey]
    public int IdDocUnif { get; set; }
    public string IdTipoDocumento { get; set; }
    public int IdEstado { get; set; }
    public string Descripcion { get; set; }
    public int IdPersona { get; set; }
    public short IdDepRecepcion { get; set; }
    public string IdUbicacionDefecto { get; set; }
    public string NombrePer { get; set; }
    public bool DigitarCant { get; set; }
    public string SerieRemito { get; set; }
    public string NroRemito { get; set; }
    public int IdDocCross { get; set; }
    public short TipoIngCross { get; set; }
    public string DescTDoc { get; set; }
    public int NumeroDoc { get; set; }
    public short IdEstadoEntCross { get; set; }
    public string EntregasCross { get; set; }
    public short CantDepEntrega { get; set; }
}
