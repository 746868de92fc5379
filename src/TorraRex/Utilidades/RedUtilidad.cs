/*
 * Checks network access and reads, checks for or writes whole local files. The file helpers catch
 * every exception, report it to the user through Pta.MensajeAsync, and then return false or null,
 * so callers only ever see a failure value. EscribirArchivo replaces an existing file by deleting
 * it before opening a new one.
 */
using TorraRex.Utilidades;

namespace TorraRex.Utilidades
{
    public class Red
    {
        public static bool HayConexion()
        {
            // Any access level other than None, including Local or ConstrainedInternet, counts as
            // connected.
            if (Connectivity.Current.NetworkAccess == NetworkAccess.None)
            {
                return false;
            }
            return true;
        }
        public static async Task<bool> ExisteArchivo(string Archivo)
        {
            try
            {
                if (File.Exists(Archivo))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync("Error al buscar Archivo " + ex.Message);
                return false;
            }
        }

        public static async Task<string> LeerArchivo(string Archivo)
        {
            try
            {
                if (File.Exists(Archivo))
                {

                    using (Stream fileStream = File.OpenRead(Archivo))
                    {
                        using (var reader = new StreamReader(fileStream))
                        {
                            return await reader.ReadToEndAsync();
                        }
                    }
                }
                // A missing file gives null, the same as a read error, but shows no message.
                return null;
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync("Error al Leer el Archivo " + ex.Message);
                return null;
            }
        }
        public static async Task<bool> EscribirArchivo(string Archivo, string Datos)
        {
            try
            {
                if (File.Exists(Archivo))
                {
                    // Deleting first matters because File.OpenWrite does not truncate, and writing
                    // a shorter string over an old file would leave its tail behind.
                    File.Delete(Archivo);
                }
                using (FileStream outputStream = File.OpenWrite(Archivo))
                {
                    using (var streamWriter = new StreamWriter(outputStream))
                    {
                        await streamWriter.WriteAsync(Datos);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync("Error al Crear el Archivo " + ex.Message);
                return false;
            }
        }


    }
}
