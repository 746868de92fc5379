/*
 * SQLite row keyed by Id, holding Entregas and Zonas as plain strings.
 */
using SQLite;

namespace TorraRex.Modelos;

[Table("ControlTareaEgreso")]
public class ControlTareaEgreso
{
    [PrimaryKey]
    public int Id { get; set; }
    public string Entregas { get; set; }
    public string Zonas { get; set; }
}
