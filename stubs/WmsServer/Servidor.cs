// Stand-in for the company's WMS web service: the host, its in-memory SQLite database (seeded from datos.json)
// and the helpers every route file uses. Routes answer JSON shaped like the client's models (TorraRex.Modelos).
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Fila = System.Collections.Generic.Dictionary<string, object>;

namespace WmsServer;

public static class Servidor
{
    /// <summary>Builds the service on the URL given with --urls; each call gets a fresh database from the seed.</summary>
    public static WebApplication Crear(string[] args)
    {
        var b = WebApplication.CreateSlimBuilder(args);
        b.Configuration.Sources.Clear();
        b.Configuration.AddCommandLine(args);
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = b.Build();
        var db = new Db(app);
        app.Lifetime.ApplicationStopped.Register(db.Dispose);
        Config.Mapear(db); Tareas.Mapear(db); Ubicaciones.Mapear(db); Stock.Mapear(db); Etiquetas.Mapear(db); Renvenix.Mapear(db);
        return app;
    }
}

/// <summary>A refusal: the route answers it as its error row (Id -1 and the message, as the client reads it).</summary>
public class Fallo(string m) : Exception(m);

/// <summary>The query of a request: Params split on ';' and the other query names.</summary>
public class Req(HttpRequest r, string[] p = null)
{
    readonly string[] p = p ?? r.Query["Params"].ToString().Split(';');
    /// <summary>The same request with its Params reordered (-1: an empty piece).</summary>
    public Req Orden(params int[] i) => new(r, i.Select(k => k < 0 ? "" : this[k]).ToArray());
    public string this[int i] => i < p.Length ? p[i].Trim() : "";
    public int I(int i) => int.TryParse(this[i], out var v) ? v : 0;
    public bool B(int i) => this[i].ToUpper() is "TRUE" or "1" or "S";
    public string Q(string n) => r.Query[n].ToString().Trim();
    public int QI(string n) => int.TryParse(Q(n), out var v) ? v : 0;
}

public class Db : IDisposable
{
    readonly SqliteConnection c = new("Data Source=:memory:");
    readonly WebApplication app;
    SqliteTransaction tx;

    public Db(WebApplication app)
    {
        this.app = app;
        c.Open();
        tx = c.BeginTransaction();
        Cargar();
        tx.Commit(); tx = null;
    }

    public void Dispose() => c.Dispose();

    /// <summary>One row as a JSON object: Fila("Id", -1, "Desc", "...").</summary>
    public static Fila R(params object[] kv)
    {
        var d = new Fila();
        for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
        return d;
    }
    public static object[] Uno(params object[] kv) => [R(kv)];

    // Error rows as each ApiRest method reads them.
    public static readonly Func<string, object> Resp = m => Uno("Id", -1, "Desc", m);
    public static readonly Func<string, object> Dat = m => Uno("Art", "-1", "Des", "", "Resp", m);
    public static readonly Func<string, object> Det = m => Uno("IdDocUnif", -1, "Descripcion", m);
    public static readonly Func<string, object> LpnE = m => Uno("Id", -1, "LpnPll", m, "Ubicacion", "");

    public void Get(string ruta, Func<string, object> err, Func<Req, object> f) =>
        app.MapGet(ruta, (HttpRequest r) => Ejecutar(err, () => f(new Req(r))));

    /// <summary>POST routes read the JSON body as the client sends it and answer a JSON string.</summary>
    public void Post<T>(string ruta, Func<Req, T, string> f) =>
        app.MapPost(ruta, async (HttpRequest r) =>
        {
            var cuerpo = await new StreamReader(r.Body).ReadToEndAsync();
            return Ejecutar(m => "Error: " + m, () => f(new Req(r), JsonConvert.DeserializeObject<T>(cuerpo)));
        });

    IResult Ejecutar(Func<string, object> err, Func<object> f)
    {
        object res;
        lock (this)
        {
            tx = c.BeginTransaction();
            try { res = f(); tx.Commit(); }
            catch (Exception e) { tx.Rollback(); res = err(e.GetBaseException().Message); }
            finally { tx.Dispose(); tx = null; }
        }
        return res as IResult ?? Results.Text(JsonConvert.SerializeObject(res), "application/json; charset=utf-8");
    }

    SqliteCommand Cmd(string sql, object[] a)
    {
        var k = c.CreateCommand();
        k.CommandText = sql; k.Transaction = tx;
        for (int i = 0; i < a.Length; i++) k.Parameters.AddWithValue("@" + i, a[i] ?? DBNull.Value);
        return k;
    }

    public List<Fila> Q(string sql, params object[] a)
    {
        using var k = Cmd(sql, a);
        using var r = k.ExecuteReader();
        var l = new List<Fila>();
        while (r.Read())
        {
            var d = new Fila();
            for (int i = 0; i < r.FieldCount; i++) d[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            l.Add(d);
        }
        return l;
    }
    public Fila Q1(string sql, params object[] a) => Q(sql, a).FirstOrDefault();
    public object V(string sql, params object[] a) { using var k = Cmd(sql, a); var v = k.ExecuteScalar(); return v is DBNull ? null : v; }
    public long N(string sql, params object[] a) => Convert.ToInt64(V(sql, a) ?? 0L);
    public int X(string sql, params object[] a) { using var k = Cmd(sql, a); return k.ExecuteNonQuery(); }

    /// <summary>The seed: one key per table, its first row the column definitions, rows may leave trailing columns out.</summary>
    void Cargar()
    {
        var ruta = Path.Combine(Path.GetDirectoryName(typeof(Db).Assembly.Location)!, "datos.json");
        foreach (var t in JObject.Parse(File.ReadAllText(ruta)).Properties())
        {
            var filas = (JArray)t.Value;
            var cols = filas[0].Select(x => (string)x).ToArray();
            X($"create table {t.Name} ({string.Join(",", cols)})");
            foreach (JArray f in filas.Skip(1))
                X($"insert into {t.Name} ({string.Join(",", cols.Take(f.Count).Select(k => k.Split(' ')[0]))}) values ({string.Join(",", f.Select((_, i) => "@" + i))})",
                  f.Select(v => v.Type switch { JTokenType.Integer => (long)v, JTokenType.Float => (double)v, JTokenType.Boolean => (bool)v ? 1 : 0, JTokenType.Null => null, _ => (object)(string)v }).ToArray());
        }
        // Task lines as ColTareaDet, with the article's description, the pending quantity and the location's letter, colour and zone.
        X(@"create view VDet as select d.IdColTareaDet, d.IdDocUnif, d.IdDocumento, d.IdArticulo, coalesce(a.Descripcion,'') Descripcion, d.Cantidad, d.Lectura,
              d.IdDepEntrega, d.IdUbicacion, d.IdLPN, d.EstadoLPN, d.FechaVence, d.Lote, d.Cantidad - d.Lectura Diferencia, coalesce(a.UsaVencimiento,0) UsaVencimiento,
              d.IdOrden, coalesce(u.Letra,'') LetraUbic, coalesce(u.Color,'') ColorUbic, coalesce(u.Zona,'') Zona, coalesce(u.Orden,0) OrdenUbic
            from ColTareaDet d join ColTarea t on t.IdDocUnif = d.IdDocUnif left join Articulo a on a.IdArticulo = d.IdArticulo
            left join Ubicacion u on u.IdUbicacion = d.IdUbicacion and u.IdDeposito = t.IdDeposito;
          update ColTareaDet set IdOrden = IdColTareaDet where IdOrden = 0;
          insert into Stock (IdDeposito, IdArticulo) select distinct IdDeposito, IdArticulo from Existencia e
            where not exists (select 1 from Stock s where s.IdDeposito = e.IdDeposito and s.IdArticulo = e.IdArticulo);
          update Stock set Stk = (select sum(Cantidad) from Existencia e where e.IdDeposito = Stock.IdDeposito and e.IdArticulo = Stock.IdArticulo)
            where exists (select 1 from Existencia e where e.IdDeposito = Stock.IdDeposito and e.IdArticulo = Stock.IdArticulo)");
    }

    // ---- shared look-ups and moves ----

    public Fila Art(string cod) =>
        Q1("select * from Articulo where IdArticulo = @0", cod.ToUpper()) ?? throw new Fallo($"Articulo {cod} no existe");

    public Fila Ubic(object dep, string ubic, bool controlar = false)
    {
        var u = Q1("select * from Ubicacion where IdDeposito = @0 and IdUbicacion = @1", dep, ubic.ToUpper())
            ?? throw new Fallo($"Ubicacion {ubic} No existe o No pertenece al Deposito");
        return controlar && (long)u["Habilitada"] == 0 ? throw new Fallo($"Ubicacion {ubic} inhabilitada") : u;
    }

    /// <summary>An LPN by its code or by its number alone (LPN before PLL).</summary>
    public Fila Lpn(string id) => Q1("select * from Lpn where IdLPN = @0 or (@0 <> '' and @0 not glob '*[^0-9]*' and cast(substr(IdLPN, 4) as integer) = cast(@0 as integer)) order by IdLPN",
        id.ToUpper()) ?? throw new Fallo($"LPN {id} no existe");

    /// <summary>Task by id; refuses a closed one, one of other types, or one taken by another user (usu > 0 takes it).</summary>
    public Fila Tarea(int id, string tipos = null, string nombre = "", long usu = 0)
    {
        var t = Q1("select * from ColTarea where IdDocUnif = @0", id) ?? throw new Fallo($"No existe la Tarea {id}");
        if ((long)t["IdEstado"] == 2) throw new Fallo($"La Tarea {id} ya esta cerrada");
        if (tipos != null && !tipos.Split(',').Contains((string)t["IdTipoDocumento"])) throw new Fallo($"La Tarea {id} no es de {nombre}");
        if (usu > 0)
        {
            var otro = (long)t["IdUsuario"];
            if (otro > 0 && otro != usu) throw new Fallo($"La Tarea {id} esta tomada por {V("select Nombre from Usuario where IdUsuario = @0", otro)}");
            X("update ColTarea set IdEstado = 1, IdUsuario = @1 where IdDocUnif = @0", id, usu);
        }
        return t;
    }

    /// <summary>Stock of a deposit and its location rows: adds n (or takes it, loose rows first, when lpn is null).</summary>
    public void Mover(object dep, string ubic, string art, string lpn, long n, string venc = null, string lote = null)
    {
        if (X("update Stock set Stk = Stk + @2 where IdDeposito = @0 and IdArticulo = @1", dep, art, n) == 0)
            X("insert into Stock (IdDeposito, IdArticulo, Stk) values (@0, @1, @2)", dep, art, Math.Max(n, 0));
        if (n > 0 || lpn != null)
        {
            if (X("update Existencia set Cantidad = Cantidad + @4, FechaVence = coalesce(@5, FechaVence), Lote = coalesce(@6, Lote) where IdDeposito = @0 and IdUbicacion = @1 and IdArticulo = @2 and IdLPN = @3",
                  dep, ubic, art, lpn ?? "", n, venc, lote) == 0 && n > 0)
                X("insert into Existencia (IdDeposito, IdUbicacion, IdArticulo, IdLPN, Cantidad, FechaVence, Lote) values (@0, @1, @2, @3, @4, coalesce(@5, '0001-01-01T00:00:00'), coalesce(@6, ''))",
                  dep, ubic, art, lpn ?? "", n, venc, lote);
        }
        else
            foreach (var e in Q("select rowid r, Cantidad from Existencia where IdDeposito = @0 and IdUbicacion = @1 and IdArticulo = @2 order by IdLPN", dep, ubic, art))
            {
                long k = Math.Min((long)e["Cantidad"], -n);
                X("update Existencia set Cantidad = Cantidad - @1 where rowid = @0", e["r"], k);
                if ((n += k) == 0) break;
            }
        X("delete from Existencia where Cantidad <= 0");
    }

    /// <summary>A date as the client types it (dd-mm-yyyy, dd/mm/yy, yyyy-mm-dd) in the form the models read; null when empty.</summary>
    public static string Fecha(string s)
    {
        if (s == "") return null;
        string[] f = ["d-M-yyyy", "d/M/yyyy", "d-M-yy", "d/M/yy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "M/d/yyyy H:mm:ss", "d/M/yyyy H:mm:ss"];
        return DateTime.TryParseExact(s, f, System.Globalization.CultureInfo.InvariantCulture, 0, out var d)
            ? d.ToString("yyyy-MM-ddT00:00:00") : throw new Fallo($"Vencimiento {s} no valido");
    }
}
