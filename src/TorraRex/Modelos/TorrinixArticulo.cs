using TorraRex.Servicios;

namespace TorraRex.Modelos;
public class TorrinixArticulo
{
    public int Id {  get; set; }
    public string Desc {  get; set; }
    public string IdUbic {  get; set; }
    public int StkAct {  get; set; }
    public int StkRes {  get; set; }
}

//INVENTARIO
public class ActualizarStock 
{
    public int IdEmp { get; set; }
    public int IdDep { get; set; }
    public int IdEquipo { get; set; }
    public int IdArt { get; set; } // articulo a actualizar
    public int StkReal { get; set; } // cantidad leida a actualizar
    public int IdUsuario { get; set; } // ID del usuario que realiza la actualizacion
}
