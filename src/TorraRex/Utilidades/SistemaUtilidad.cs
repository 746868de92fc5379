using System.Text.Json;
using TorraRex.Modelos;
using TorraRex.Servicios;
using static SQLite.SQLite3;


namespace TorraRex.Utilidades
{
    public class Sistema
    {
        public static async Task<bool> SincronizarInicio(string UrlApiRest)
        {
            //Se sincroniza con el servidor central para actualizar empresas, depositos y equipos
            bool b = false;
            if (UrlApiRest != null)
            {
                BaseDato.CrearBD();
                b = await BaseDato.EliminarTodosReg<DepEmpresa>();
                if (b) { b = await BaseDato.EliminarTodosReg<Equipo>(); };
                if (b) { b = await BaseDato.EliminarTodosReg<Deposito>(); };
                if (b) { b = await BaseDato.EliminarTodosReg<Empresa>(); };
                string nomEmp = "";
                if (b)
                {
                    var emps = await ApiRest.RecibirEmpresa();
                    if (emps != null)
                    {
                        b = await BaseDato.AgregarReg<Empresa>(emps.ToList());
                        foreach (Empresa empresa in emps)
                        {
                            if (empresa.Descripcion.Contains("BLUEHARBOR")) { nomEmp = "GarsaVel"; };
                        }
                    }
                    else { b = false; }
                }
                if (b)
                {
                    var r = await ApiRest.RecibirDeposito();
                    if (r != null)
                    {
                        b = await BaseDato.AgregarReg<Deposito>(r.ToList());
                    }
                    else { b = false; }
                }
                if (b)
                {
                    var r = await ApiRest.RecibirDepEmpresa();
                    if (r != null)
                    {
                        b = await BaseDato.AgregarReg<DepEmpresa>(r.ToList());
                    }
                    else { b = false; }
                }
                if (b)
                { //Obtenemos el equipo
                    var r = await ApiRest.RecibirEquipo(nomEmp);
                    if (r != null)
                    {
                        b = await BaseDato.AgregarReg<Equipo>(r.ToList());
                    }
                    else { b = false; }
                }
            }
            return b;
        }


        public static async Task<bool> CargarParametros(string UrlApiRest, int IdEmp, int IdTienda, int IdEquipo)
        {
            bool b = false;
            if (UrlApiRest != null)
            {
                var r = await ApiRest.RecibirParametro(IdEmp, IdTienda, IdEquipo);
                if (r != null) b = await BaseDato.EliminarTodosReg<Parametro>();
                if (b)
                {
                    b = await BaseDato.AgregarReg<Parametro>(r.ToList());
                }
            }
            return b;
        }

        public static async Task<bool> ValidarFecha(string sFecha)
        {
            if (sFecha != null && sFecha != "")
            {
                var sconsFec = sFecha.Split("-");
                if (sconsFec.Length == 3)
                {
                    if ((sconsFec[0] == null || sconsFec[0] == "") ||
                         ((sconsFec[0] != null && sconsFec[0] != "") && (Fto.CTShort(sconsFec[0]) < 00 || Fto.CTShort(sconsFec[0]) > 31)))
                    {
                        await Pta.MensajeAsync("Dia Invalido");
                        return false;
                    }
                    if ((sconsFec[1] == null || sconsFec[1] == "") ||
                         ((sconsFec[1] != null && sconsFec[1] != "") && (Fto.CTShort(sconsFec[1]) < 00 || Fto.CTShort(sconsFec[1]) > 12)))
                    {
                        await Pta.MensajeAsync("Mes Invalido");
                        return false;
                    }
                    if ((sconsFec[2] != null && sconsFec[2] != "") && (Fto.CTShort(sconsFec[2]) < 100))
                    {
                        sconsFec[2] = (Fto.CTShort(sconsFec[2]) + (Fto.CTShort(sconsFec[2]) < 90 ? 2000 : 1900)).ToString();
                    }
                    if ((sconsFec[2] == null || sconsFec[2] == "") ||
                         ((sconsFec[2] != null && sconsFec[2] != "") && (Fto.CTShort(sconsFec[2]) < 1950 || Fto.CTShort(sconsFec[2]) > 2100)))
                    {
                        await Pta.MensajeAsync("Año Invalido");
                        return false;
                    }
                    try
                    {
                        DateTime.Parse(sFecha.Replace("-", "/"));
                        return true;
                    }
                    catch (Exception ex)
                    {
                        await Pta.MensajeAsync("Fecha Invalida " + ex.Message);
                        return false;
                    }

                }
                else
                {
                    await Pta.MensajeAsync("Fecha Invalida");
                    return false;
                }

            }
            return false;
        }
#if ANDROID
        public static string? ObtenerIdEquipoAndroid()
        {
            string? deviceIdentifier = Android.Provider.Settings.Secure.GetString(
                            Android.App.Application.Context.ContentResolver,
                            Android.Provider.Settings.Secure.AndroidId);
            return deviceIdentifier;
        }
        public static string ObtenerNombreEquipoAndroid()
        {
                        string deviceName = Android.OS.Build.Model;

            return deviceName;
        }
#endif

        public static async Task ValidarLicencia(string Distribucion) {

            try
            {
                if (await Red.ExisteArchivo(Path.Combine(FileSystem.AppDataDirectory, "Renvenix.lic")))
                {
                    string contenidoenc = await Red.LeerArchivo(Path.Combine(FileSystem.AppDataDirectory, "Renvenix.lic"));

                    bool bactvalwebserv = false;
                    DateTime fecminima = new DateTime(1950, 1, 1);
                    DateTime fecactval = Preferences.Get("FechaLicencia", fecminima);
                    if (fecactval.Year > DateTime.Now.Year || (fecactval.Year == DateTime.Now.Year && fecactval.Month > DateTime.Now.Month))
                    {
                        bactvalwebserv = true;
                        Preferences.Set("FechaLicencia", DateTime.Now);
                    }

                    var rw = await ApiRest.VerificarLicencia(Psi.NroCliente.ToString() + ";" + Utilidades.Sistema.ObtenerIdEquipoAndroid() + ";" + Distribucion + ";" + bactvalwebserv.ToString(), contenidoenc);

                    //Si el encriptado no condice o el vence el plazo necesita ser renovado
                    if (rw != null)
                    {
                        if (rw.FirstOrDefault().Id != "1")
                        {
                            rw = await ApiRest.ActivarLicencia(Psi.NroCliente.ToString() + ";" + Utilidades.Sistema.ObtenerIdEquipoAndroid() + ";" + Utilidades.Sistema.ObtenerNombreEquipoAndroid() + ";" + Distribucion, contenidoenc);
                            if (rw != null && rw.FirstOrDefault().Contenido != "")
                            {
                                if (!await Red.EscribirArchivo(Path.Combine(FileSystem.AppDataDirectory, "Renvenix.lic"), rw.FirstOrDefault().Contenido))
                                {
                                    await Pta.MensajeAsync("No se puede crear archivo de Licencia");
                                    Application.Current.Quit();
                                    return;
                                }
                            }
                            else
                            {
                                Application.Current.Quit();
                                return;

                            }
                        }
                    }
                    else
                    {
                        await Pta.MensajeAsync("No se puede conectar al Webservice");
                        Application.Current.Quit();
                        return;
                    }
                }
                else
                {
                    var rw = await ApiRest.ActivarLicencia(Psi.NroCliente.ToString() + ";" + Utilidades.Sistema.ObtenerIdEquipoAndroid() + ";" + Utilidades.Sistema.ObtenerNombreEquipoAndroid() + ";" + Distribucion, "");

                    if (rw != null && rw.FirstOrDefault().Contenido != "")
                    {
                        if (!await Red.EscribirArchivo(Path.Combine(FileSystem.AppDataDirectory, "Renvenix.lic"), rw.FirstOrDefault().Contenido))
                        {
                            await Pta.MensajeAsync("No se puede crear archivo de Licencia");
                            Application.Current.Quit();
                            return;
                        }
                        else
                        {
                            Preferences.Set("FechaLicencia", DateTime.Now);
                        }
                    }
                    else
                    {
                        Application.Current.Quit();
                    }

                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
                Application.Current.Quit();
            }
        }

    }
}
