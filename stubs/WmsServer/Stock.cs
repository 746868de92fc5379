// Stand-in for the company's WMS web service: articles, stock per deposit and per size, images, and the Torrinix stock control.
namespace WmsServer;

static class Stock
{
    /// <summary>A company's parameter (its own value, else the default of IdEmpresa 0).</summary>
    static string Param(Db db, int emp, int id) => (string)db.V(
        "select Valor from Parametro where IdParametro = @1 and IdEmpresa in (0, @0) and IdTienda = 0 and IdEquipo = 0 order by IdEmpresa desc limit 1", emp, id) ?? "";

    /// <summary>A part of the code as the parameters 32/33 give it ("Talle,7,8"): its start and length.</summary>
    static (int, int) Parte(string v) => v.Split(',') is [_, var i, var f] ? (int.Parse(i), int.Parse(f) - int.Parse(i) + 1) : (0, 0);

    public static void Mapear(Db db)
    {
        // Params=IdEmp;IdDep;IdTienda;IdArt;Campos;PorParte;StkLocal;IdDeposito. One row per deposit (IdDep > 0: that one; StkLocal: the device's
        // IdDeposito; else the company's); PorParte S: one row per size of the article's base code (CodT/DesT part 1, CodA/DesA part 2);
        // the base code itself with N: its sizes summed. Campos: S/N flags, in order: less reserved, less señado, plus pending (missing: N).
        // Ori 1 = the device's deposit.
        // The asked article's rows first; an article without stock: a "-2" notice row, then a row with 0.
        db.Get("Api/Stock/ConsStock2", m => Db.Uno("IdArt", "-1", "Des", m), q =>
        {
            int emp = q.I(0), local = q.I(7);
            var a = db.Art(q[3]);
            string cod = (string)a["IdArticulo"], c = q[4].ToUpper();
            var ((i1, l1), (i2, l2)) = (Parte(Param(db, emp, 32)), Parte(Param(db, emp, 33)));
            int largo = i1 - 1;
            bool variantes = largo > 0 && cod.Length >= largo && db.N("select count(*) from Articulo where IdArticulo like @0 || '_%'", cod[..largo]) > 0,
                 partes = variantes && q[5].ToUpper() == "S", suma = variantes && !partes && cod.Length == largo;
            string stk = "s.Stk" + (c.Length > 0 && c[0] == 'S' ? " - s.Reservado" : "") + (c.Length > 1 && c[1] == 'S' ? " - s.Seniado" : "") + (c.Length > 2 && c[2] == 'S' ? " + s.Pendiente" : ""),
                   deps = q.I(1) > 0 ? "s.IdDeposito = @2" : q.B(6) ? "s.IdDeposito = @3" : "s.IdDeposito in (select IdDeposito from DepEmpresa where IdEmpresa = @0)",
                   par = !partes ? "" : $", substr(s.IdArticulo, {i1}, {l1}) CodT, (select Descripcion from Parte where Parte = 1 and Cod = substr(s.IdArticulo, {i1}, {l1})) DesT" +
                         (l2 > 0 ? $", substr(s.IdArticulo, {i2}, {l2}) CodA, (select Descripcion from Parte where Parte = 2 and Cod = substr(s.IdArticulo, {i2}, {l2})) DesA" : "");
            var filas = db.Q($@"select s.IdDeposito IdDep, {(suma ? "@5" : "s.IdArticulo")} IdArt, {(suma ? "@4" : "a.Descripcion")} Des, @4 DesArt,
                    {(suma ? $"sum({stk})" : stk)} Stk, printf('%.2f', a.Precio) Pre, d.Descripcion DesDep, s.IdDeposito = @3 Ori{par}
                  from Stock s join Articulo a on a.IdArticulo = s.IdArticulo join Deposito d on d.IdDeposito = s.IdDeposito
                  where s.IdArticulo {(partes || suma ? "like @1 || '_%'" : "= @1")} and {deps}{(suma ? " group by s.IdDeposito" : "")}
                  order by s.IdArticulo <> @5, s.IdDeposito, s.IdArticulo", emp, partes || suma ? cod[..largo] : cod, q.I(1), local, a["Descripcion"], cod);
            if (filas.Count > 0) return filas;
            var dep = q.I(1) > 0 ? q.I(1) : local;
            return new[] { Db.R("IdArt", "-2", "Des", $"El Articulo {cod} no tiene stock en los depositos consultados"),
                Db.R("IdDep", dep, "IdArt", cod, "Des", a["Descripcion"], "DesArt", a["Descripcion"], "Stk", 0, "Pre", $"{a["Precio"]:0.00}",
                     "DesDep", db.V("select Descripcion from Deposito where IdDeposito = @0", dep), "Ori", dep == local ? 1 : 0) };
        });

        // ?IdEmp&IdArt&PorParte: the article (Art, Des, Vencim = it uses expiry).
        db.Get("Api/Articulo/ConsUnArt", m => Db.Uno("Art", "-1", "Des", m), q =>
        {
            var a = db.Art(q.Q("IdArt"));
            return Db.Uno("Art", a["IdArticulo"], "Des", a["Descripcion"], "Vencim", a["UsaVencimiento"], "Resp", "");
        });

        // ?IdEmp&IdTie&IdArt: the article's picture (or its base code's), base64 PNG in Ima; none: an empty list.
        db.Get("Api/Articulo/ConsArtImagen", m => Db.Uno("Art", "", "Des", m, "Ima", "-1"), q => db.Q(
            "select IdArticulo Art, Descripcion Des, Imagen Ima from Articulo where coalesce(Imagen, '') <> '' and @0 like IdArticulo || '%' order by length(IdArticulo) desc limit 1",
            q.Q("IdArt").ToUpper()));

        // ?IdDep&IdArt&IdEmp&IdUbicNueva: the article's stock in the deposit (numeric codes); a location given becomes the article's location there.
        db.Get("Api/Torrinix/ConsTorrinixArticulo", m => Db.Uno("Id", -1, "Desc", m), q =>
        {
            int dep = q.QI("IdDep");
            var a = db.Art(q.Q("IdArt"));
            if (!int.TryParse((string)a["IdArticulo"], out var id)) throw new Fallo($"Articulo {a["IdArticulo"]} no valido para el Control de Stock");
            if (q.Q("IdUbicNueva") != "")
            {
                var u = db.Ubic(dep, q.Q("IdUbicNueva"))["IdUbicacion"];
                if (db.X("update Stock set IdUbic = @2 where IdDeposito = @0 and IdArticulo = @1", dep, a["IdArticulo"], u) == 0)
                    db.X("insert into Stock (IdDeposito, IdArticulo, IdUbic) values (@0, @1, @2)", dep, a["IdArticulo"], u);
            }
            var s = db.Q1("select * from Stock where IdDeposito = @0 and IdArticulo = @1", dep, a["IdArticulo"]);
            return Db.Uno("Id", id, "Desc", a["Descripcion"], "IdUbic", s?["IdUbic"] ?? "", "StkAct", s?["Stk"] ?? 0L, "StkRes", s?["Reservado"] ?? 0L);
        });

        // POST body ActualizarStock: sets the article's stock in the deposit to StkReal; answers "Ajuste grabado: ..." or "Error: why".
        db.Post<Ajuste>("Api/Torrinix/TorrinixAjuste", (q, x) =>
        {
            var a = db.Art((x ?? throw new Fallo("Sin datos del ajuste")).IdArt.ToString());
            if (x.StkReal < 0) throw new Fallo($"Stock {x.StkReal} no valido");
            var antes = db.N("select Stk from Stock where IdDeposito = @0 and IdArticulo = @1", x.IdDep, a["IdArticulo"]);
            if (db.X("update Stock set Stk = @2 where IdDeposito = @0 and IdArticulo = @1", x.IdDep, a["IdArticulo"], x.StkReal) == 0)
                db.X("insert into Stock (IdDeposito, IdArticulo, Stk) values (@0, @1, @2)", x.IdDep, a["IdArticulo"], x.StkReal);
            return $"Ajuste grabado: Articulo {x.IdArt} stock {antes} -> {x.StkReal}";
        });
    }

    public class Ajuste { public int IdEmp, IdDep, IdEquipo, IdArt, StkReal, IdUsuario; }
}
