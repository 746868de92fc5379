/*
 * SQLite-mapped row of ColTareaDet: one detail line holding the expected Cantidad, the read
 * Lectura and their Diferencia, plus location, LPN and expiry data.
 */
using System;
using TorraRex.Modelos;
using static TorraRex.Servicios.BaseDato;
using SQLite;

namespace TorraRex.Modelos;

[Table("ColTareaDet")]
public class ColTareaDet
{
    /// <summary>
    /// Primary key without AutoIncrement, so each detail line needs its own caller-supplied id.
    /// </summary>
    [PrimaryKey]
    public int IdColTareaDet { get; set; }
    public int IdDocUnif { get; set; }
    public int IdDocumento { get; set; }
    public string IdArticulo { get; set; }
    public string Descripcion { get; set; }
    public int Cantidad { get; set; }
    public int Lectura { get; set; }
    public short IdDepEntrega { get; set; }
    public string IdUbicacion { get; set; }
    public string IdLPN { get; set; }
    public bool EstadoLPN { get; set; }
    /// <summary>
    /// The value is never null; rows that set no date keep DateTime.MinValue.
    /// </summary>
    public DateTime FechaVence { get; set; }
    public string Lote { get; set; }
    public int Diferencia { get; set; }
    public bool UsaVencimiento { get; set; }
    public int IdOrden { get; set; }
}
