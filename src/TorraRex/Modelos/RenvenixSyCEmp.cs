/*
 * Plain record pairing an IdEmp identifier with a NomEmp name.
 */
using TorraRex.Servicios;

namespace TorraRex.Modelos;
public class RenvenixSyCEmp
{
    public string IdEmp { get; set; }
    public string NomEmp { get; set; }
}
