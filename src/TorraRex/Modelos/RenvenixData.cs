/*
 * Three data shapes: a header, detail rows tied to it through LectCab, and a totals record
 * carrying a message.
 */
using TorraRex.Servicios;

namespace TorraRex.Modelos;
public class RenvenixLecCab
{
    public string LectCab { get; set; }
    public string Descripcion { get; set; }
}

public class RenvenixLecDet
{
    public string Articulo { get; set; }
    public string NroSerie { get; set; }
    public string LectCab { get; set; }
    /// <summary>
    /// Defaults to 1, so a detail built without setting Cantidad counts as a single unit.
    /// </summary>
    public int Cantidad { get; set; } = 1;
}

public class RenvenixLecTotal
{
    public int TotDoc { get; set; }
    public int TotArt { get; set; }
    public string Mens { get; set; }
}
