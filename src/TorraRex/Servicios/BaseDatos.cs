/*
 * Keeps one lazily opened SQLite connection to TorraRex.db in the app data folder, shared by every
 * static method. Each operation calls Conectar first, which opens the connection once and then
 * reuses it. Errors are caught, their innermost message shown through Pta, and turned into false,
 * 0 or null instead of being thrown. CrearBD creates the five tables once, tracked by a preference
 * flag rather than by inspecting the database.
 */
using SQLite;
using TorraRex.Modelos;
using TorraRex.Utilidades;

namespace TorraRex.Servicios;
public class BaseDato
{
    /// <summary>
    /// Null until the first successful Conectar; no code here sets it back to null, so later calls
    /// reuse it.
    /// </summary>
    private static SQLiteConnection? cnx;
    public static bool Conectar()
    {
        try
        {
            if (cnx != null)
            {
                return true;
            }
            // The true argument makes sqlite-net store DateTime values as ticks.
            cnx = new SQLiteConnection(Path.Combine(FileSystem.AppDataDirectory, "TorraRex.db"), true);
            return true;
        }
        catch (Exception ex)
        {
            string mensaje = ex.GetBaseException().Message;
            Pta.Mensaje(mensaje);
            return false;
        }
    }

    public static bool CrearBD()
    {
        // The flag lives in Preferences, so tables are created only on the first run; false is
        // returned both when the flag is already set and when Conectar fails.
        bool baseCreada = Preferences.Get("BaseDatosCreada", false);
        if (!baseCreada && Conectar())
        {
            cnx!.CreateTable<Parametro>();
            cnx!.CreateTable<Empresa>();
            cnx!.CreateTable<Deposito>();
            cnx!.CreateTable<DepEmpresa>();
            cnx!.CreateTable<Equipo>();
            Preferences.Set("BaseDatosCreada", true);
            return true;
        }
        return false;
    }
    /// <summary>
    /// InsertAll runs the whole list in one transaction by default in sqlite-net; the method is
    /// async only to await the error message, the insert itself is synchronous.
    /// </summary>
    public async static Task<bool> AgregarReg<T>(List<T> modelos)
    {
        try
        {
            if (Conectar())
            {
                cnx!.InsertAll(modelos);
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            string mensaje = ex.GetBaseException().Message;
            await Pta.MensajeAsync(mensaje);
            return false;
        }
    }
    public async static Task<bool> AgregarUnReg<T>(T modelo)
    {
        try
        {
            if (Conectar())
            {
                cnx!.Insert(modelo!);
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            string mensaje = ex.GetBaseException().Message;
            await Pta.MensajeAsync(mensaje);
            return false;
        }
    }
    /// <summary>
    /// Removes every row of the table mapped from T.
    /// </summary>
    public async static Task<bool> EliminarTodosReg<T>()
    {
        try
        {
            if (Conectar())
            {
                cnx!.DeleteAll<T>();
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            string mensaje = ex.GetBaseException().Message;
            await Pta.MensajeAsync(mensaje);
            return false;
        }
    }
    /// <summary>
    /// Deletes by primary key, so T needs a PrimaryKey attribute, as Empresa and Deposito have.
    /// </summary>
    public async static Task<bool> EliminarReg<T>(int Id)
    {
        try
        {
            if (Conectar())
            {
                cnx!.Delete<T>(Id);
                return true;
            }
            return false;
        }
        catch (Exception ex)
        {
            string mensaje = ex.GetBaseException().Message;
            await Pta.MensajeAsync(mensaje);
            return false;
        }
    }
    /// <summary>
    /// Returns the affected row count, or 0 on no connection or error, so 0 alone does not separate
    /// failure from a statement that changed nothing.
    /// </summary>
    public async static Task<int> Ejecutar(string sql)
    {
        try
        {
            if (Conectar())
            {
                return cnx!.Execute(sql);
            }
            return 0;
        }
        catch (Exception ex)
        {
            string mensaje = ex.GetBaseException().Message;
            await Pta.MensajeAsync(mensaje);
            return 0;
        }
    }

    // retorna una tabla en base a un sql
    public static List<T>? ConsTabla<T>(string sql) where T :new()
    {
        // Serves every Cons lookup in the models; the SQL runs as given, and null means no
        // connection or an error already shown with the synchronous Pta.Mensaje.
        try
        {
            if (Conectar())
            {
                return cnx!.Query<T>(sql);
            }
            return null;
        }
        catch (Exception ex)
        {
            string mensaje = ex.GetBaseException().Message;
            Pta.Mensaje(mensaje);
            return null;
        }
    }

}
