// Stand-in for the company's WMS web service: companies, deposits, devices, parameters, login and licences.
namespace WmsServer;

static class Config
{
    public static void Mapear(Db db)
    {
        Func<string, object> desc(string id) => m => Db.Uno(id, -1, "Desc", m);
        db.Get("Api/Empresa/ConsEmpresa", desc("Id"), q => db.Q("select IdEmpresa Id, Descripcion [Desc] from Empresa order by IdEmpresa"));
        db.Get("Api/Deposito/ConsDeposito", desc("Id"), q => db.Q("select IdDeposito Id, Descripcion [Desc], IdTienda from Deposito order by IdDeposito"));
        db.Get("Api/Deposito/ConsDepositoEmp", desc("IdDep"),
            q => db.Q("select IdDeposito IdDep, IdEmpresa IdEmp, Descripcion [Desc], UbicWms from DepEmpresa order by IdEmpresa, IdDeposito"));
        // TipoAplicacion: CT (the handhelds' list, asked when a BLUEHARBOR company exists) or CW.
        db.Get("Api/Equipo/ConsEquipo", desc("Id"), q => db.Q(
            "select IdEquipo Id, Descripcion [Desc], IdEmpresa IdEmp, IdDeposito IdDep from Equipo where TipoAplicacion = @0 order by IdEquipo", q.Q("TipoAplicacion").ToUpper()));

        // Params=IdEmp;IdTienda;IdEquipo: the defaults (IdEmpresa 0), the company's, the store's and the device's own, the last winning.
        db.Get("Api/Parametro/ConsParamWms", desc("Id"), q =>
        {
            if (db.N("select count(*) from Empresa where IdEmpresa = @0", q.I(0)) == 0) throw new Fallo($"Empresa {q[0]} no valida");
            return db.Q(@"select IdParametro Id, Descripcion [Desc], Valor Val from Parametro where IdEmpresa in (0, @0) and IdTienda in (0, @1) and IdEquipo in (0, @2)
                          order by IdParametro, IdEmpresa, IdEquipo, IdTienda", q.I(0), q.I(1), q.I(2))
                .GroupBy(p => p["Id"]).Select(g => g.Last());
        });

        // Params=conTarj;usu;contra;IdEmpresa. Answers the user (Id, Desc = name), then one row per permission code (Id = code, Desc = name).
        db.Get("Api/Seguridad/IngresoAlSistema", Db.Resp, q =>
        {
            var u = (q.B(0) ? db.Q1("select * from Usuario where Tarjeta = @0 and Tarjeta <> '' and IdEmpresa in (0, @1)", q[1], q.I(3))
                            : db.Q1("select * from Usuario where lower(Usuario) = lower(@0) and Clave = @1 and IdEmpresa in (0, @2)", q[1], q[2], q.I(3)))
                ?? throw new Fallo(q.B(0) ? "Tarjeta no valida" : "Usuario o Clave incorrecta");
            return new[] { Db.R("Id", u["IdUsuario"], "Desc", u["Nombre"]) }.Concat(db.Q(
                "select Id, Descripcion [Desc] from Permiso where instr(',' || @0 || ',', ',' || Id || ',') > 0 order by Id", u["Permisos"]));
        });

        // Licences: always refused (Id "-1" and why); nothing makes them accept.
        foreach (var r in new[] { "Activar", "Verificar" })
            db.Get($"Api/Licencia/{r}Licencia", m => Db.Uno("Id", "-1", "Descripcion", m, "Contenido", ""),
                q => Db.Uno("Id", "-1", "Descripcion", $"Licencia rechazada: el cliente {q[0]} no tiene licencias Renvenix habilitadas para el equipo {q[1]}", "Contenido", ""));
    }
}
