/*
 * UbicacionDep is a location with a description. UbicacionArt holds an origin, a 64-bit Disponible
 * count, a 16-bit IdDep with its description, a Tipo and an IdLPN.
 */
using TorraRex.Servicios;

namespace TorraRex.Modelos;
public class UbicacionDep
{
    public string IdUbicacion { get; set; }
    public string Desc { get; set; }

}

public class UbicacionArt
{
    public string IdArtUbicLPN { get; set; }
    public string IdOri { get; set; }
    public string DescOri { get; set; }
    public Int64 Disponible { get; set; }
    public Int16 IdDep { get; set; }
    public string DescDep { get; set; }        
    public string Tipo { get; set; }
    public string IdLPN { get; set; }
}
