// Stand-in for the company's WMS web service: locations, LPNs and pallets, put-away, location moves and look-ups.
// LPN states: 1 open (being filled), 2 closed, 3 stored at a location by put-away.
namespace WmsServer;

static class Ubicaciones
{
    const string W = "Api/WmsTarea/";

    public static void Mapear(Db db)
    {
        // ?IdDeposito&IdUbicacion&Controlar (True also refuses a disabled location). Besides IdUbicacion and Desc: Letra, Color, Zona.
        db.Get("Api/Ubicacion/ConsUbicacionId", m => Db.Uno("IdUbicacion", "-1", "Desc", m), q =>
        {
            var u = db.Ubic(q.QI("IdDeposito"), q.Q("IdUbicacion"), q.Q("Controlar").ToUpper() == "TRUE");
            return Db.Uno("IdUbicacion", u["IdUbicacion"], "Desc", u["Descripcion"], "Letra", u["Letra"], "Color", u["Color"], "Zona", u["Zona"]);
        });

        // ?IdEmpresa&IdArtUbicLPN: an article (its locations, Tipo A), a location (its articles, Tipo U) or an LPN (its articles, Tipo L)
        // in the company's deposits; IdOri "-2" when it does not exist or holds nothing.
        db.Get("Api/Ubicacion/ConsBuscoArtUbicacion", m => Db.Uno("IdOri", "-1", "DescOri", m), q =>
        {
            string c = q.Q("IdArtUbicLPN").ToUpper(), deps = "select IdDeposito from DepEmpresa where IdEmpresa = @0";
            if (c == "") throw new Fallo("Ingrese Articulo, Ubicacion o LPN");
            string tipo = null; object desc = null;
            if (db.Q1("select Descripcion from Articulo where IdArticulo = @0", c) is { } a) (tipo, desc) = ("A", a["Descripcion"]);
            else if (db.Q1($"select Descripcion from Ubicacion where IdUbicacion = @1 and IdDeposito in ({deps})", q.QI("IdEmpresa"), c) is { } u) (tipo, desc) = ("U", u["Descripcion"]);
            else if (db.Q1($"select IdUbicacion from Lpn where IdLPN = @1 and IdDeposito in ({deps})", q.QI("IdEmpresa"), c) is { } l) (tipo, desc) = ("L", "LPN en " + l["IdUbicacion"]);
            string campo = tipo == "A" ? "IdArticulo" : tipo == "U" ? "IdUbicacion" : "IdLPN", sel = tipo == "A" ? "e.IdUbicacion" : "e.IdArticulo";
            List<Dictionary<string, object>> filas = tipo == null ? [] : db.Q($@"select {sel} IdArtUbicLPN, @1 IdOri, @2 DescOri, sum(e.Cantidad) Disponible, e.IdDeposito IdDep, d.Descripcion DescDep,
                    '{tipo}' Tipo, e.IdLPN from Existencia e join Deposito d on d.IdDeposito = e.IdDeposito where e.{campo} = @1 and e.IdDeposito in ({deps})
                    group by e.IdDeposito, {sel}, e.IdLPN having sum(e.Cantidad) > 0 order by e.IdDeposito, 1, e.IdLPN", q.QI("IdEmpresa"), c, desc);
            return filas.Count > 0 ? filas : Db.Uno("IdOri", "-2", "DescOri", c);
        });

        // Params=IdDeposito;IdArticulo: the article's fixed location (where its loose stock is): Id 0, Desc = the location.
        db.Get("Api/Ubicacion/ConsArtDepUbicacion", Db.Resp, q => Db.Uno("Id", 0, "Desc", db.V(
            "select IdUbicacion from Existencia where IdDeposito = @0 and IdArticulo = @1 and IdLPN = '' and IdUbicacion <> '' order by Cantidad desc limit 1", q.I(0), q[1].ToUpper())
            ?? throw new Fallo($"El Articulo {q[1]} no tiene Ubicacion Fija en el Deposito")));

        // Params=IdDeposito;IdTienda;EsLpn;IdEmpresa: a new open LPN (True) or pallet, LpnPll = its code.
        db.Get(W + "CrearIdLpnPallet", Db.LpnE, q =>
        {
            string pre = q.B(2) ? "LPN" : "PLL", id = pre + (db.N("select coalesce(max(cast(substr(IdLPN, 4) as integer)), 0) from Lpn where substr(IdLPN, 1, 3) = @0", pre) + 1).ToString("D11");
            db.X("insert into Lpn (IdLPN, IdDeposito, EsLpn, Estado) values (@0, @1, @2, 1)", id, q.I(0), q.B(2) ? 1 : 0);
            return Db.Uno("Id", 0, "LpnPll", id, "Ubicacion", "");
        });

        // Params=IdDeposito: the last LPN code of the deposit.
        db.Get(W + "MaxLpn", Db.LpnE, q => Db.Uno("Id", 0, "LpnPll", db.V("select max(IdLPN) from Lpn where IdDeposito = @0 and IdLPN like 'LPN%'", q.I(0))
            ?? throw new Fallo("El Deposito no tiene LPN"), "Ubicacion", ""));

        // Params=IdDocUnif;IdLPN;IdUsuario;IdEmpresa;IdEquipo: (re)opens an LPN of this receipt (or a new one); Id 0 and its location.
        db.Get(W + "AbrirLpnIngreso", Db.LpnE, q => Abrir(db, q, true));
        db.Get(W + "AbrirLpnEgreso", Db.LpnE, q => Abrir(db, q, false));

        // Params=IdDocUnif;IdLPN;...: closes the LPN (also after its task was closed).
        foreach (var r in new[] { "CerrarLpnIngreso", "CerrarLpnEgreso" })
            db.Get(W + r, Db.LpnE, q =>
            {
                var l = db.Lpn(q[1]);
                db.X("update Lpn set Estado = 2 where IdLPN = @0 and Estado = 1; update ColTareaDet set EstadoLPN = 0 where IdLPN = @0", l["IdLPN"]);
                return Db.Uno("Id", 0, "LpnPll", l["IdLPN"], "Ubicacion", l["IdUbicacion"]);
            });

        // A closed LPN (its number alone is enough): Id = the units it holds. Params=IdLPN;IdDocUnif;IdDeposito;EsCambioUbicacion (put-away:
        // an LPN of that task when the task names LPNs; Desc = the LPN's code) or IdEmpresa;IdDeposito;IdLPN (location move: Desc = its location).
        db.Get(W + "BuscarLPN", Db.Resp, q =>
        {
            bool alma = q[3] != "";
            var l = Lpn(db, alma ? q.I(2) : q.I(1), alma ? q[0] : q[2]);
            if (alma && !DeLaTarea(db, q.I(1), l)) throw new Fallo($"LPN {l["IdLPN"]} no pertenece a la Tarea");
            return Db.Uno("Id", db.N("select coalesce(sum(Cantidad), 0) from Existencia where IdLPN = @0", l["IdLPN"]), "Desc", alma ? l["IdLPN"] : l["IdUbicacion"]);
        });

        // Params=IdDocUnif;IdLPN;IdUbicacion;IdUsuario;IdDeposito;EsCambioUbicacion: put-away, moves the LPN and its stock to the location
        // (IdDocUnif 0: no task). Id = the task's LPNs still to store.
        db.Get(W + "GrabarAlmaUbic", Db.Resp, q =>
        {
            if (q.I(0) > 0) db.Tarea(q.I(0), "UCA", "Almacenaje");
            var l = Lpn(db, q.I(4), q[1]);
            var u = (string)db.Ubic(l["IdDeposito"], q[2], true)["IdUbicacion"];
            if (!DeLaTarea(db, q.I(0), l)) throw new Fallo($"LPN {l["IdLPN"]} no pertenece a la Tarea");
            db.X(@"update Existencia set IdUbicacion = @1 where IdLPN = @0; update Lpn set IdUbicacion = @1, Estado = 3 where IdLPN = @0;
                   update ColTareaDet set Lectura = Cantidad where IdDocUnif = @2 and IdLPN = @0", l["IdLPN"], u, q.I(0));
            long faltan = db.N("select count(*) from ColTareaDet where IdDocUnif = @0 and IdLPN <> '' and Lectura < Cantidad", q.I(0));
            return Db.Uno("Id", faltan, "Desc", $"LPN {l["IdLPN"]} almacenada en {u}");
        });

        // Params=IdEmpresa;IdDeposito;IdUbicacion;IdArticulo: the article's loose stock at the location (Id = quantity, Desc = the article's code).
        db.Get(W + "ConsArtUbicacion", Db.Resp, q =>
        {
            var a = db.Art(q[3]);
            long d = db.N("select coalesce(sum(Cantidad), 0) from Existencia where IdDeposito = @0 and IdUbicacion = @1 and IdArticulo = @2 and IdLPN = ''", q.I(1), q[2].ToUpper(), a["IdArticulo"]);
            return d > 0 ? Db.Uno("Id", d, "Desc", a["IdArticulo"]) : throw new Fallo($"La Ubicacion {q[2]} no tiene el Articulo {a["IdArticulo"]}");
        });

        // Params=IdDeposito;IdUbicacion;IdArticulo;LargoBase: what the location holds (of that article or base code when given), as ColTareaDet rows.
        db.Get(W + "CargarArticuloDisponible", Db.Det, q =>
        {
            var l = db.Q(@"select 0 IdDocUnif, e.IdArticulo, a.Descripcion, sum(e.Cantidad) Cantidad, sum(e.Cantidad) Diferencia, e.IdUbicacion, e.IdLPN, e.FechaVence, e.Lote,
                             a.UsaVencimiento from Existencia e join Articulo a on a.IdArticulo = e.IdArticulo where e.IdDeposito = @0 and e.IdUbicacion = @1
                             and (@2 = '' or e.IdArticulo = @2 or substr(e.IdArticulo, 1, @3) = @2) group by e.IdArticulo, e.IdLPN, e.FechaVence, e.Lote order by e.IdArticulo, e.IdLPN",
                q.I(0), q[1].ToUpper(), q[2].ToUpper(), q.I(3) > 0 ? q.I(3) : 1000);
            return l.Count > 0 ? l : throw new Fallo($"No hay disponible {(q[2] == "" ? "" : "de " + q[2] + " ")}en la Ubicacion {q[1]}");
        });

        // POST ?Params=IdEmpresa;IdDeposito;IdUsuario;IdEquipo, body = CambiarUbic[] (Tipo A article / L LPN, Artic, Cant, Venc, Lote, UbicD, UbicA).
        // All or nothing; answers "OK" or "Error: why".
        db.Post<List<CambiarUbic>>(W + "GrabarCambioUbic", (q, movs) =>
        {
            if (movs == null || movs.Count == 0) throw new Fallo("No hay movimientos para grabar");
            foreach (var m in movs)
            {
                string de = (string)db.Ubic(q.I(1), m.UbicD ?? "")["IdUbicacion"], a = (string)db.Ubic(q.I(1), m.UbicA ?? "", true)["IdUbicacion"];
                if (m.Tipo?.ToUpper().StartsWith('L') == true)
                {
                    var l = Lpn(db, q.I(1), m.Artic ?? "");
                    if ((string)l["IdUbicacion"] != de) throw new Fallo($"LPN {m.Artic} no esta en la Ubicacion {de}");
                    db.X("update Existencia set IdUbicacion = @1 where IdLPN = @0; update Lpn set IdUbicacion = @1 where IdLPN = @0", l["IdLPN"], a);
                    continue;
                }
                var art = (string)db.Art(m.Artic ?? "")["IdArticulo"];
                if (!int.TryParse(m.Cant, out var n) || n <= 0) throw new Fallo($"Cantidad {m.Cant} no valida");
                long hay = db.N("select coalesce(sum(Cantidad), 0) from Existencia where IdDeposito = @0 and IdUbicacion = @1 and IdArticulo = @2 and IdLPN = ''", q.I(1), de, art);
                if (hay < n) throw new Fallo($"La Ubicacion {de} tiene {hay} del Articulo {art}");
                db.Mover(q.I(1), de, art, "", -n);
                db.Mover(q.I(1), a, art, "", n, Db.Fecha(m.Venc?.Trim() ?? ""), string.IsNullOrWhiteSpace(m.Lote) ? null : m.Lote);
            }
            return "OK";
        });
    }

    /// <summary>Whether the LPN may be stored for the task: any when the task (0: none) names no LPN.</summary>
    static bool DeLaTarea(Db db, int id, Dictionary<string, object> l) => id == 0 || db.N("select count(*) from ColTareaDet where IdDocUnif = @0 and IdLPN <> ''", id) == 0
        || db.N("select count(*) from ColTareaDet where IdDocUnif = @0 and IdLPN = @1", id, l["IdLPN"]) > 0;

    /// <summary>An LPN of the deposit (any when dep is 0) that is not open.</summary>
    static Dictionary<string, object> Lpn(Db db, int dep, string id)
    {
        var l = db.Lpn(id);
        if (dep > 0 && (long)l["IdDeposito"] != dep) throw new Fallo($"LPN {id} no pertenece al Deposito");
        return (long)l["Estado"] == 1 ? throw new Fallo($"LPN {id} esta abierta") : l;
    }

    static object Abrir(Db db, Req q, bool ingreso)
    {
        var l = db.Lpn(q[1]);
        long doc = (long)l["IdDocUnif"];
        if (doc != 0 && doc != q.I(0)) throw new Fallo($"LPN {q[1]} pertenece a la Tarea {doc}");
        if ((long)l["Estado"] == 3) throw new Fallo($"LPN {q[1]} ya esta almacenada en {l["IdUbicacion"]}");
        if (!ingreso && db.N("select count(*) from Existencia where IdLPN = @0", l["IdLPN"]) > 0) throw new Fallo($"LPN {q[1]} tiene stock en {l["IdUbicacion"]}");
        db.X("update Lpn set Estado = 1, IdDocUnif = @1 where IdLPN = @0; update ColTareaDet set EstadoLPN = 1 where IdDocUnif = @1 and IdLPN = @0", l["IdLPN"], q.I(0));
        return Db.Uno("Id", 0, "LpnPll", l["IdLPN"], "Ubicacion", l["IdUbicacion"]);
    }

    public class CambiarUbic { public string Tipo, Artic, Cant, Venc, Lote, UbicD, UbicA; }
}
