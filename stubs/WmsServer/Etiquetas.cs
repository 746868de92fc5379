// Stand-in for the company's WMS web service: label designs and the label text for the printer.
using Newtonsoft.Json;

namespace WmsServer;

static class Etiquetas
{
    public static void Mapear(Db db)
    {
        // ?IdEmp&IdEquipo&TipoDisenio: the designs of the company and device (IdEmpresa/IdEquipo 0 = all).
        db.Get("Api/ImpreEtiqueta/ConsDisenioEtiqueta", m => Results.BadRequest(m), q => db.Q(
            "select IdDis, Descripcion [Desc] from Disenio where IdEmpresa in (0, @0) and IdEquipo in (0, @1) and TipoDisenio = @2 order by IdDis",
            q.QI("IdEmp"), q.QI("IdEquipo"), q.QI("TipoDisenio")));

        // ?IdEmp&IdTienda&IdEquipo&IdDis&Articulo&Cantidad&Lenguaje: the design with {ART}, {DES}, {PRE} filled, once per copy, its lines
        // joined with þ, as a JSON string (þ left unescaped: the client unpacks the raw text). Unknown design or article: 404; bad quantity: 400.
        db.Get("Api/ImpreEtiqueta/GenerarImpresionEtiqueta", m => Results.NotFound(m), q =>
        {
            var d = (string)db.V("select Texto from Disenio where IdDis = @0", q.QI("IdDis")) ?? throw new Fallo($"Diseño {q.Q("IdDis")} no existe");
            var a = db.Art(q.Q("Articulo"));
            int n = q.QI("Cantidad");
            if (n < 1 || n > 9999) return Results.BadRequest($"Cantidad {q.Q("Cantidad")} no valida");
            var t = d.Replace("{ART}", (string)a["IdArticulo"]).Replace("{DES}", (string)a["Descripcion"]).Replace("{PRE}", $"{a["Precio"]:0.00}");
            return Results.Text(JsonConvert.SerializeObject(string.Join("\u00fe", Enumerable.Repeat(t, n))), "application/json; charset=utf-8");
        });
    }
}
