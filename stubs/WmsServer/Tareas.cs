// Stand-in for the company's WMS web service: tasks (ColTarea, ColTareaDet), their readings, release, closing and verification.
// Every reading route takes Params=IdDocUnif;IdUbicacion;IdArticulo;Cantidad;Vencimiento;Lote;IdLPN;IdUsuario
// (Cantidad negative subtracts; Vencimiento dd-mm-yyyy; empty pieces where not used) and answers one DatosArtic row:
// Art, Des, Vencim (the article uses expiry), Grabo, RegGrabados, Resp "", Pendientes and Lecturas of the lines read (see each route).
using Fila = System.Collections.Generic.Dictionary<string, object>;

namespace WmsServer;

static class Tareas
{
    const string W = "Api/WmsTarea/", Ing = "OCC,IMP,TRE,ORM", Egr = "ENT,OEM";
    static readonly string[] Grupos = [Ing, Egr, "VER", "UCA", "UCO", "UTR"];

    /// <summary>Tipo of ConsColTarea: a letter of the Tareas routes (I, E, V, A, C, T) or its number 1-6, type codes (OCC,IMP), or ""/0 for all.</summary>
    static string Grupo(string t)
    {
        if (t is "" or "0") return "";
        int i = t.Length == 1 ? Math.Max("IEVACT".IndexOf(char.ToUpper(t[0])), "123456".IndexOf(t[0])) : -1;
        return i >= 0 ? Grupos[i] : t.ToUpper();
    }

    record Lect(Fila T, int Id, object Dep, string Ubic, Fila A, string Art, int N, string Venc, string Lote, string Lpn);

    static Lect Leer(Db db, Req q, string tipos, string nombre)
    {
        var t = db.Tarea(q.I(0), tipos, nombre);
        var ubic = q[1].ToUpper();
        if (ubic != "") db.Ubic(t["IdDeposito"], ubic);
        var a = db.Art(q[2]);
        if (!int.TryParse(q[3], out var n) || n == 0) throw new Fallo($"Cantidad {q[3]} no valida");
        return new(t, q.I(0), t["IdDeposito"], ubic, a, (string)a["IdArticulo"], n, Db.Fecha(q[4]), q[5] == "" ? null : q[5], q[6] == "" ? "" : (string)db.Lpn(q[6])["IdLPN"]);
    }

    static object Leido(Lect l, long lect, long pend) => Db.Uno("Art", l.Art, "Des", l.A["Descripcion"], "Vencim", l.A["UsaVencimiento"],
        "Grabo", true, "RegGrabados", 1, "Resp", "", "Pendientes", Math.Max(pend, 0), "Lecturas", lect);

    public static void Mapear(Db db)
    {
        // Params=IdDeposito;Tipo;IdDocUnif;Filtro;ConZona;Unificado. IdDocUnif > 0: that task (any type); else the deposit's open tasks
        // of that Tipo, Filtro being SQL on ColTarea's columns.
        db.Get(W + "ConsColTarea", Db.Det, q =>
        {
            int dep = q.I(0), id = q.I(2);
            if (id > 0)
            {
                var t = db.Tarea(id);
                return (long)t["IdDeposito"] == dep ? new[] { t } : throw new Fallo($"La Tarea {id} no pertenece al Deposito");
            }
            return db.Q($"select * from ColTarea where IdDeposito = @0 and IdEstado < 2 and (@1 = '' or instr(',' || @1 || ',', ',' || IdTipoDocumento || ',') > 0)" +
                        $"{(q[3] == "" ? "" : $" and ({q[3]})")} order by IdDocUnif", dep, Grupo(q[1]));
        });

        // Params=IdDocUnif;IdUsuario;IdEmpresa;IdTienda;UsaVencLote. Takes the receipt for the user.
        db.Get(W + "ControlTareaIngreso", m => Db.Uno("IdDocUnif", -1, "EntregasCross", m), q =>
        {
            var t = db.Tarea(q.I(0), Ing, "Ingreso", q.I(1));
            return Db.Uno("IdDocUnif", t["IdDocUnif"], "EntregasCross", t["EntregasCross"],
                "UsaVencimLote", q.B(4) && db.N("select count(*) from VDet where IdDocUnif = @0 and UsaVencimiento = 1", t["IdDocUnif"]) > 0);
        });

        // Params=IdDocUnif;ConZona;IdUsuario;IdEmpresa;IdTienda;UbicZona. Takes the picking for the user; Zonas = the zone chosen with ConZona, else
        // the zones still to pick, comma separated.
        db.Get(W + "ControlTareaEgreso", m => Db.Uno("Id", -1, "Entregas", m), q =>
        {
            var t = db.Tarea(q.I(0), Egr, "Egreso", q.I(2));
            var zonas = db.Q("select distinct Zona from VDet where IdDocUnif = @0 and Diferencia > 0 and Zona <> '' order by Zona", t["IdDocUnif"]).Select(z => (string)z["Zona"]).ToList();
            if (q.B(1) && q[5] != "" && !zonas.Contains(q[5].ToUpper())) throw new Fallo($"La Zona {q[5]} no tiene pendientes en la Tarea");
            return Db.Uno("Id", t["IdDocUnif"], "Entregas", t["NombrePer"], "Zonas", q.B(1) && q[5] != "" ? q[5].ToUpper() : string.Join(",", zonas));
        });

        // Params=filtro;orden: SQL on ColTareaDet's columns (plus Diferencia = Cantidad - Lectura, LetraUbic, ColorUbic, Zona).
        db.Get(W + "ConsColTareaDet", Db.Det, q => db.Q($"select * from VDet where {(q[0] == "" ? "1" : q[0])} order by {(q[1] == "" ? "IdOrden" : q[1])}"));

        // Params=filtro;tbase;IdDocUnif;ubicZona;LargoBase;tdif;xvenc;conZonas;top;idUbic. As ListadeDatos' options name them, tbase keeps the
        // lines with a difference and tdif sums by base code. Lines summed by location and article (also expiry and lot when xvenc), in picking
        // order; ubicZona: the zones (comma separated) when conZonas; filtro (SQL) replaces IdDocUnif.
        db.Get(W + "ConsDetalleTarea", Db.Det, q =>
        {
            string art = q.B(5) && q.I(4) > 0 ? $"substr(v.IdArticulo, 1, {q.I(4)})" : "v.IdArticulo", w = q[0] != "" ? $"({q[0]})" : "IdDocUnif = @0";
            if (q.B(7) && q[3] != "") w += " and instr(',' || @1 || ',', ',' || Zona || ',') > 0";
            if (q[9] != "") w += " and IdUbicacion = @2";
            return db.Q($@"select min(IdColTareaDet) IdColTareaDet, IdDocUnif, max(IdDocumento) IdDocumento, {art} IdArticulo,
                  coalesce((select a.Descripcion from Articulo a where a.IdArticulo = {art}), min(v.Descripcion)) Descripcion, sum(Cantidad) Cantidad,
                  sum(Lectura) Lectura, max(IdDepEntrega) IdDepEntrega, IdUbicacion, max(IdLPN) IdLPN, max(EstadoLPN) EstadoLPN, max(FechaVence) FechaVence,
                  max(Lote) Lote, sum(Diferencia) Diferencia, max(UsaVencimiento) UsaVencimiento, min(IdOrden) IdOrden, max(LetraUbic) LetraUbic,
                  max(ColorUbic) ColorUbic, max(Zona) Zona
                from VDet v where {w} group by IdDocUnif, IdUbicacion, {art}{(q.B(6) ? ", FechaVence, Lote" : "")}{(q.B(1) ? " having sum(Diferencia) <> 0" : "")}
                order by min(OrdenUbic), IdUbicacion, min(IdOrden) limit @3", q.I(2), q[3].ToUpper(), q[9].ToUpper(), q.I(8) > 0 ? q.I(8) : -1);
        });

        // Receipt: the article must be in the task; past its quantity is refused where the task has TopeCant 1. With an open LPN the read
        // goes to the LPN's own line (taking its quantity from the line without LPN) and to the LPN at its location.
        // Lecturas / Pendientes: the article's read and pending in the task.
        db.Get(W + "GrabarLecturaIngreso", Db.Dat, q =>
        {
            var l = Leer(db, q, Ing, "Ingreso");
            var filas = db.Q("select * from ColTareaDet where IdDocUnif = @0 and IdArticulo = @1 order by IdLPN", l.Id, l.Art);
            if (filas.Count == 0) throw new Fallo($"El Articulo {l.Art} no pertenece a la Tarea");
            long cant = filas.Sum(f => (long)f["Cantidad"]), lect = filas.Sum(f => (long)f["Lectura"]);
            if (l.N > 0 && (long)l.T["TopeCant"] == 1 && lect + l.N > cant) throw new Fallo($"La lectura supera la cantidad de la Tarea (pendiente {cant - lect})");
            Fila b = filas[0], r = filas.FirstOrDefault(f => (string)f["IdLPN"] == l.Lpn);
            long libre = (string)b["IdLPN"] == "" ? Math.Max(0, (long)b["Cantidad"] - (long)b["Lectura"]) : 0;
            string ubic = l.Ubic != "" ? l.Ubic : (string)l.T["IdUbicacionDefecto"];
            if (l.Lpn != "")
            {
                var lp = db.Lpn(l.Lpn);
                if ((long)lp["Estado"] != 1) throw new Fallo($"LPN {l.Lpn} no esta abierta");
                if ((string)lp["IdUbicacion"] != "") ubic = (string)lp["IdUbicacion"];
                db.X("update Lpn set IdDocUnif = @1, IdUbicacion = @2 where IdLPN = @0", l.Lpn, l.Id, ubic);
                if (r == null)
                {
                    db.X("insert into ColTareaDet (IdDocUnif, IdArticulo, IdUbicacion, IdLPN, EstadoLPN, IdOrden) values (@0, @1, @2, @3, 1, @4)", l.Id, l.Art, b["IdUbicacion"], l.Lpn, b["IdOrden"]);
                    r = db.Q1("select * from ColTareaDet where IdColTareaDet = last_insert_rowid()");
                }
            }
            r ??= b;
            long nl = (long)r["Lectura"] + l.N, k = r == b ? 0 : l.N > 0 ? Math.Min(l.N, libre) : -Math.Max(0, (long)r["Cantidad"] - nl);
            if (nl < 0) throw new Fallo("La lectura no puede quedar negativa");
            db.X("update ColTareaDet set Cantidad = Cantidad - @1 where IdColTareaDet = @0", b["IdColTareaDet"], k);
            db.X("update ColTareaDet set Cantidad = Cantidad + @1, Lectura = @2, FechaVence = coalesce(@3, FechaVence), Lote = coalesce(@4, Lote) where IdColTareaDet = @0",
                r["IdColTareaDet"], k, nl, l.Venc, l.Lote);
            db.Mover(l.Dep, ubic, l.Art, l.Lpn, l.N, l.Venc, l.Lote);
            return Leido(l, lect + l.N, cant - lect - l.N);
        });

        // Picking and transfer: refuses an article not in the task, a location the article is not picked from, more than pending;
        // takes the stock from the line's location. Picking into an open LPN records it for verification.
        // Lecturas: the article's read in the task; Pendientes: what is left of it (at that location where the task has locations).
        // Picking also takes its own layout: IdDocUnif;IdColTareaDet;IdUbicacion;IdArticulo;Cantidad;Vencimiento;Lote;IdUsuario;...
        db.Get(W + "GrabarLecturaEgreso", Db.Dat, q => Retirar(db, int.TryParse(q[1], out _) ? q.Orden(0, 2, 3, 4, 5, 6, -1, 7) : q, Egr, "Egreso"));
        db.Get(W + "GrabarLecturaTransfer", Db.Dat, q => Retirar(db, q, "UTR", "Transferencia"));

        // Count: adds to the counted quantity of that location and article (a new line when the task had none).
        // Lecturas: counted there; Pendientes: what the line expected beyond that.
        db.Get(W + "GrabarLecturaConteo", Db.Dat, q =>
        {
            var l = Leer(db, q, "UCO", "Conteo");
            var r = db.Q1("select * from ColTareaDet where IdDocUnif = @0 and IdUbicacion = @1 and IdArticulo = @2 and IdLPN = ''", l.Id, l.Ubic, l.Art);
            long nl = (r == null ? 0 : (long)r["Lectura"]) + l.N;
            if (nl < 0) throw new Fallo("El conteo no puede quedar negativo");
            if (r == null)
                db.X("insert into ColTareaDet (IdDocUnif, IdArticulo, Lectura, IdUbicacion, FechaVence, Lote) values (@0, @1, @2, @3, coalesce(@4, '0001-01-01T00:00:00'), coalesce(@5, ''))",
                    l.Id, l.Art, nl, l.Ubic, l.Venc, l.Lote);
            else db.X("update ColTareaDet set Lectura = @1, FechaVence = coalesce(@2, FechaVence), Lote = coalesce(@3, Lote) where IdColTareaDet = @0", r["IdColTareaDet"], nl, l.Venc, l.Lote);
            return Leido(l, nl, (r == null ? 0 : (long)r["Cantidad"]) - nl);
        });

        // Verification (VER task, or a picking's own LPNs): adds to Verificado, not past what was picked. Lecturas: verified; Pendientes: left to verify.
        db.Get(W + "GrabarLecturaVerificacion", Db.Dat, q =>
        {
            var l = Leer(db, q, "VER," + Egr, "Verificacion");
            var filas = db.Q("select rowid r, * from Verif where IdDocUnif = @0 and IdArticulo = @1 and (@2 = '' or IdLPN = @2) order by IdLPN", l.Id, l.Art, l.Lpn);
            if (filas.Count == 0) throw new Fallo($"El Articulo {l.Art} no pertenece a la Verificacion");
            long pend = filas.Sum(f => (long)f["Lectura"] - (long)f["Verificado"]), ver = filas.Sum(f => (long)f["Verificado"]), n = l.N;
            if (n > pend) throw new Fallo($"La cantidad supera lo pendiente de verificar ({pend})");
            if (-n > ver) throw new Fallo("La verificacion no puede quedar negativa");
            foreach (var f in n > 0 ? filas : Enumerable.Reverse(filas))
            {
                long k = n > 0 ? Math.Min(n, (long)f["Lectura"] - (long)f["Verificado"]) : -Math.Min(-n, (long)f["Verificado"]);
                db.X("update Verif set Verificado = Verificado + @1 where rowid = @0", f["r"], k);
                if ((n -= k) == 0) break;
            }
            return Leido(l, ver + l.N, pend - l.N);
        });

        // Params=IdDocUnif;IdUsuario. Closing a count (UCO) sets the stock of each location and article read to what was counted.
        db.Get(W + "CerrarTarea", Db.Resp, q =>
        {
            var t = db.Tarea(q.I(0));
            if ((string)t["IdTipoDocumento"] == "UCO")
                foreach (var f in db.Q("select IdUbicacion, IdArticulo, sum(Lectura) Lectura from ColTareaDet where IdDocUnif = @0 group by IdUbicacion, IdArticulo having sum(Lectura) > 0", t["IdDocUnif"]))
                    db.Mover(t["IdDeposito"], (string)f["IdUbicacion"], (string)f["IdArticulo"], null, (long)f["Lectura"] - db.N(
                        "select coalesce(sum(Cantidad), 0) from Existencia where IdDeposito = @0 and IdUbicacion = @1 and IdArticulo = @2", t["IdDeposito"], f["IdUbicacion"], f["IdArticulo"]));
            db.X("update ColTarea set IdEstado = 2 where IdDocUnif = @0", t["IdDocUnif"]);
            return Db.Uno("Id", 0, "Desc", $"Tarea {t["IdDocUnif"]} cerrada");
        });

        // Params=IdDocUnif;IdUsuario: frees the task for any user.
        db.Get(W + "LiberarTarea", Db.Resp, q =>
        {
            var t = db.Tarea(q.I(0));
            db.X("update ColTarea set IdEstado = 0, IdUsuario = 0 where IdDocUnif = @0", t["IdDocUnif"]);
            return Db.Uno("Id", 0, "Desc", $"Tarea {t["IdDocUnif"]} liberada");
        });

        // Params=IdDocUnif;...;LargoBase: the task's label.
        db.Get(W + "GrabarEtiqTarea", Db.Resp, q => Db.Uno("Id", 0, "Desc", $"Etiqueta de la Tarea {db.Tarea(q.I(0))["IdDocUnif"]} enviada a imprimir"));

        // Params=IdUsuario: the tasks the user has taken (Id = IdDocUnif, Desc = its description).
        db.Get(W + "ConsColTareaUsu", Db.Resp, q =>
        {
            var l = db.Q("select IdDocUnif Id, Descripcion [Desc] from ColTarea where IdUsuario = @0 and IdEstado = 1 order by IdDocUnif", q.I(0));
            return l.Count > 0 ? l : throw new Fallo("El usuario no tiene tareas en proceso");
        });

        // Params=IdDocUnif;IdEmpresa;IdTienda;LargoBase;;;;;SoloDiferencias;PorCodBase;top: picked (Lectura) against verified, per article.
        Func<string, object> verErr = m => Db.Uno("IdDocumento", -1, "IdArticulo", m);
        db.Get(W + "ControlarVerificacion", verErr, q =>
        {
            var id = db.Tarea(q.I(0), "VER," + Egr, "Verificacion")["IdDocUnif"];
            string art = q.B(9) && q.I(3) > 0 ? $"substr(IdArticulo, 1, {q.I(3)})" : "IdArticulo";
            var l = db.Q($"select IdDocUnif IdDocumento, {art} IdArticulo, sum(Lectura) Lectura, sum(Verificado) Verificado from Verif where IdDocUnif = @0 group by {art}" +
                         $"{(q.B(8) ? " having sum(Lectura) <> sum(Verificado)" : "")} order by 2 limit @1", id, q.I(10) > 0 ? q.I(10) : -1);
            return l.Count > 0 ? l : Db.Uno("IdDocumento", -2, "IdArticulo", q.B(8) ? "La Verificacion no tiene Diferencias" : "La Verificacion no tiene lecturas");
        });

        // Params=IdDocUnif;IdLPN;...;top: the task's LPN rows (one LPN when given); EstadoLPN 1 = open.
        db.Get(W + "ConsColTareaLPNEgr", verErr, q =>
        {
            var l = db.Q(@"select v.IdDocUnif IdDocumento, v.IdArticulo, v.Lectura, v.Verificado, v.IdLPN, case when p.Estado = 1 then 1 else 0 end EstadoLPN
                           from Verif v left join Lpn p on p.IdLPN = v.IdLPN where v.IdDocUnif = @0 and v.IdLPN <> '' and (@1 = '' or v.IdLPN = @1)
                           order by v.IdLPN, v.IdArticulo limit @2", q.I(0), q[1].ToUpper(), q.I(3) > 0 ? q.I(3) : -1);
            return l.Count > 0 ? l : throw new Fallo(q[1] == "" ? "La Tarea no tiene LPN" : $"LPN {q[1]} no pertenece a la Tarea");
        });
    }

    static object Retirar(Db db, Req q, string tipos, string nombre)
    {
        var l = Leer(db, q, tipos, nombre);
        var filas = db.Q("select * from VDet where IdDocUnif = @0 and IdArticulo = @1 order by IdOrden", l.Id, l.Art);
        if (filas.Count == 0) throw new Fallo($"El Articulo {l.Art} no pertenece a la Tarea");
        if (l.Ubic != "" && filas.Any(f => (string)f["IdUbicacion"] != "") && (filas = filas.Where(f => (string)f["IdUbicacion"] == l.Ubic).ToList()).Count == 0)
            throw new Fallo($"El Articulo {l.Art} no se retira de la Ubicacion {l.Ubic}");
        long pend = filas.Sum(f => (long)f["Diferencia"]), lect = filas.Sum(f => (long)f["Lectura"]), n = l.N;
        if (n > pend) throw new Fallo($"La cantidad supera lo pendiente ({pend})");
        if (-n > lect) throw new Fallo("La lectura no puede quedar negativa");
        if (n > 0 && l.Ubic != "" && db.N("select coalesce(sum(Cantidad), 0) from Existencia where IdDeposito = @0 and IdUbicacion = @1 and IdArticulo = @2", l.Dep, l.Ubic, l.Art) is var hay && hay < n)
            throw new Fallo($"La Ubicacion {l.Ubic} tiene {hay} del Articulo {l.Art}");
        if (l.Lpn != "" && (long)db.Lpn(l.Lpn)["Estado"] != 1) throw new Fallo($"LPN {l.Lpn} no esta abierta");
        foreach (var f in n > 0 ? filas : Enumerable.Reverse(filas))
        {
            long k = n > 0 ? Math.Min(n, (long)f["Diferencia"]) : -Math.Min(-n, (long)f["Lectura"]);
            if (k == 0) continue;
            db.X("update ColTareaDet set Lectura = Lectura + @1, FechaVence = coalesce(@2, FechaVence), Lote = coalesce(@3, Lote) where IdColTareaDet = @0", f["IdColTareaDet"], k, l.Venc, l.Lote);
            db.Mover(l.Dep, (string)f["IdUbicacion"] != "" ? (string)f["IdUbicacion"] : l.Ubic, l.Art, k > 0 ? null : "", -k);
            if ((n -= k) == 0) break;
        }
        if (l.Lpn != "" && db.X("update Verif set Lectura = Lectura + @3 where IdDocUnif = @0 and IdArticulo = @1 and IdLPN = @2", l.Id, l.Art, l.Lpn, l.N) == 0 && l.N > 0)
            db.X("insert into Verif (IdDocUnif, IdArticulo, IdLPN, Lectura) values (@0, @1, @2, @3)", l.Id, l.Art, l.Lpn, l.N);
        return Leido(l, db.N("select sum(Lectura) from ColTareaDet where IdDocUnif = @0 and IdArticulo = @1", l.Id, l.Art), pend - l.N);
    }
}
