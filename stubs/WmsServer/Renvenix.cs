// Stand-in for the company's WMS web service: the Renvenix serial-number module (customer 1000): reading headers (SlxCab),
// the serials read (SlxDet) against the known serials (NroSerie), and the customers of the SisCorp system.
namespace WmsServer;

static class Renvenix
{
    const string W = "Api/RenvenixWms/";

    public static void Mapear(Db db)
    {
        // Params=Cliente: by number, or a part of the name; empty: all.
        db.Get(W + "ConsClienteSisCorp", m => Db.Uno("IdEmp", "-1", "NomEmp", m), q =>
        {
            var l = db.Q("select IdEmp, NomEmp from SisCorp where @0 = '' or IdEmp = @0 or NomEmp like '%' || @0 || '%' order by IdEmp", q[0]);
            return l.Count > 0 ? l : throw new Fallo($"Cliente {q[0]} no existe en SisCorp");
        });

        // Params=IdEmpresa;Opcion;Documento: the header already recorded for that option and document (LectCab, Descripcion), else LectCab "0".
        db.Get(W + "ExisteSlxLectCab", m => Db.Uno("LectCab", "-1", "Descripcion", m), q =>
        {
            if (!long.TryParse(q[2], out var doc) || doc <= 0) throw new Fallo($"Documento {q[2]} no valido");
            return db.Q("select cast(LectCab as text) LectCab, Descripcion from SlxCab where IdEmpresa = @0 and Opcion = @1 and Documento = @2", q.I(0), q[1], doc)
                is [var c, ..] ? new[] { c } : Db.Uno("LectCab", "0", "Descripcion", "");
        });

        // Params=IdEmpresa;IdDeposito;Opcion;Documento;Peds;DeTerceros;Cliente (0: none);IdUsuario;Descripcion: records the header (the one
        // of that option and document, or a new one) and answers its serials read; with none yet, one row Articulo "-1", NroSerie "" with the LectCab.
        db.Get(W + "GrabarSlxLectCab", m => Db.Uno("Articulo", "-1", "NroSerie", m, "LectCab", ""), q =>
        {
            if (!long.TryParse(q[3], out var doc) || doc <= 0) throw new Fallo($"Documento {q[3]} no valido");
            string cli = q[6] is "" or "0" ? "" : q[6];
            if (cli != "" && db.N("select count(*) from SisCorp where IdEmp = @0", cli) == 0) throw new Fallo($"Cliente {cli} no existe en SisCorp");
            object[] v = [q.I(0), q.I(1), q[2], doc, q.B(4) ? 1 : 0, q.B(5) ? 1 : 0, cli, q.I(7), q[8]];
            var id = db.N("select coalesce(max(LectCab), 0) from SlxCab where IdEmpresa = @0 and Opcion = @2 and Documento = @3", v);
            if (id > 0) db.X($"update SlxCab set IdDeposito = @1, Peds = @4, DeTerceros = @5, Cliente = @6, IdUsuario = @7, Descripcion = @8 where LectCab = {id}", v);
            else
            {
                db.X("insert into SlxCab (IdEmpresa, IdDeposito, Opcion, Documento, Peds, DeTerceros, Cliente, IdUsuario, Descripcion) values (@0, @1, @2, @3, @4, @5, @6, @7, @8)", v);
                id = db.N("select last_insert_rowid()");
            }
            var l = db.Q("select Articulo, NroSerie, cast(LectCab as text) LectCab from SlxDet where LectCab = @0 order by rowid", id);
            return l.Count > 0 ? l : Db.Uno("Articulo", "-1", "NroSerie", "", "LectCab", id.ToString());
        });

        // Params=LectCab;Articulo;NroSerie;EsMas (False or "-" removes the read);IdUsuario. Refuses an unknown serial for the article and one
        // already read (in any header); answers the header's total (TotDoc) and the article's (TotArt), Mens "" (else the refusal).
        db.Get(W + "ControlarNroSerie", m => Db.Uno("TotDoc", 0, "TotArt", 0, "Mens", m), q =>
        {
            if (db.N("select count(*) from SlxCab where LectCab = @0", q.I(0)) == 0) throw new Fallo($"Cabezal {q[0]} no existe");
            string art = (string)db.Art(q[1])["IdArticulo"], ser = q[2].ToUpper();
            if (ser == "") throw new Fallo("Ingrese el Nro. de Serie");
            if (db.N("select count(*) from NroSerie where Articulo = @0 and NroSerie = @1", art, ser) == 0) throw new Fallo($"Nro. de Serie {ser} no existe para el Articulo {art}");
            if (q[3] == "-" || q[3].ToUpper() == "FALSE")
            {
                if (db.X("delete from SlxDet where LectCab = @0 and NroSerie = @1", q.I(0), ser) == 0) throw new Fallo($"Nro. de Serie {ser} no fue leido");
            }
            else if (db.V("select LectCab from SlxDet where NroSerie = @0", ser) is { } cab) throw new Fallo($"Nro. de Serie {ser} ya fue leido (cabezal {cab})");
            else db.X("insert into SlxDet (LectCab, Articulo, NroSerie) values (@0, @1, @2)", q.I(0), art, ser);
            return Db.Uno("TotDoc", db.N("select count(*) from SlxDet where LectCab = @0", q.I(0)),
                "TotArt", db.N("select count(*) from SlxDet where LectCab = @0 and Articulo = @1", q.I(0), art), "Mens", "");
        });
    }
}
