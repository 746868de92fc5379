/*
 * Wraps the endpoints of a REST service as static async methods that share one HttpClient and turn
 * JSON replies into model lists. Most methods check Red.HayConexion, run IniciarCliente against
 * the base URL stored in preferences, and send a GET whose values are joined with semicolons into
 * one Params argument. They then look at the first returned element for a sentinel id such as -1,
 * which carries a server error text. Error texts, messages for empty replies and exception
 * messages are passed to Pta.MensajeAsync, and the method returns null, so callers read null as a
 * failure already reported. A few methods post JSON, check connectivity themselves or skip
 * IniciarCliente.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TorraRex.Modelos;
using TorraRex.Utilidades;

namespace TorraRex.Servicios
{
    /// <summary>
    /// All members are static, so the only shared state is the cliente field, which every request
    /// reuses. Most public methods run IniciarCliente themselves. GrabarCambioUbic,
    /// ConsDisenioEtiqueta and CargarEtiqueta do not, so each of them needs some other method to
    /// have created the client first.
    /// </summary>
    class ApiRest
    {
        /// <summary>
        /// Null until the first IniciarCliente call. Its BaseAddress decides which server every
        /// relative "Api/..." path goes to. A request made while it is still null throws a
        /// NullReferenceException, which the calling method's catch handles.
        /// </summary>
        static HttpClient cliente;

        private static void IniciarCliente()
        {
            // A missing preference gives new Uri(""), which throws UriFormatException. Every
            // caller runs this inside its own try, so the failure surfaces through that caller's
            // catch instead of crashing.
            var url = new Uri(Preferences.Get("UrlApiRest", ""));
            // Uri equality compares the addresses, so repeated calls with an unchanged setting
            // keep the existing client and its connections. On the first call cliente is null, the
            // left side is null and can never equal the constructed Uri, so execution falls
            // through to create the client.
            if (cliente?.BaseAddress == url) return;
            // Disposes the previous client only when the URL actually changed. The
            // null-conditional covers the first call, when there is nothing to dispose.
            cliente?.Dispose();
            cliente = new HttpClient { BaseAddress = url };
        }

        /// <summary>
        /// Fetches the parameter rows for one company, store and device. The three ids are joined
        /// in that order, so 1, 2 and 5 give Params=1;2;5.
        /// </summary>
        public static async Task<IEnumerable<Parametro>> RecibirParametro(int IdEmp, int IdTienda, int IdEquipo)
        {            
            try
            {
                // When Red.HayConexion() returns false, the whole body is skipped and null is
                // returned with no message. That result looks the same as a reported failure, so
                // callers cannot tell the two apart from the return value alone.
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    string conCons = IdEmp.ToString() + ";" + IdTienda.ToString() + ";" + IdEquipo.ToString();
                    // GetStringAsync throws HttpRequestException on a non-success status, so HTTP
                    // errors go to the catch below rather than to the sentinel checks.
                    var result = await cliente.GetStringAsync($"Api/Parametro/ConsParamWms?Params={conCons}");
                    // If the body is the JSON literal null, parametro is null. The following Any()
                    // then throws ArgumentNullException, which the catch turns into a displayed
                    // message and a null result.
                    IEnumerable<Parametro> parametro = JsonConvert.DeserializeObject<IEnumerable<Parametro>>(result);

                    // The server reports errors inside the list: a first row with IdParametro -1
                    // holds the error text in Descripcion. Only the first row is inspected, so a
                    // -1 further down the list is returned as ordinary data.
                    if (parametro.Any() && parametro.FirstOrDefault().IdParametro == -1)
                    {
                        await Pta.MensajeAsync(parametro.FirstOrDefault().Descripcion);
                    }
                    else if (!parametro.Any())
                    {
                        await Pta.MensajeAsync($"Error al Consultar Parametros");
                    }
                    else
                        return parametro;
                }
            }
            catch (Exception ex)
            {
                // GetBaseException walks down to the innermost exception, so a wrapped socket or
                // parsing failure shows its own message rather than the wrapper's.
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            // Reached after any reported failure and when there is no connection.
            return null;
        }

        /// <summary>
        /// Loads the full company list with no query string. A first row with IdEmpresa -1 is an
        /// error whose text is in Descripcion. An empty list counts as a failure and is not
        /// returned.
        /// </summary>
        public static async Task<IEnumerable<Empresa>> RecibirEmpresa()
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    var result = await cliente.GetStringAsync($"Api/Empresa/ConsEmpresa");
                    IEnumerable<Empresa> empresa = JsonConvert.DeserializeObject<IEnumerable<Empresa>>(result);

                    if (empresa.Any() && empresa.FirstOrDefault().IdEmpresa == -1)
                    {
                        await Pta.MensajeAsync(empresa.FirstOrDefault().Descripcion);
                    }
                    else if (!empresa.Any())
                    {
                        await Pta.MensajeAsync($"Empresa no Valida");
                    }
                    else
                        return empresa;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        /// <summary>
        /// Loads the depot list by the same steps. The sentinel is IdDeposito -1 on the first row,
        /// with the message in Descripcion.
        /// </summary>
        public static async Task<IEnumerable<Deposito>> RecibirDeposito()
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    var result = await cliente.GetStringAsync($"Api/Deposito/ConsDeposito");
                    IEnumerable<Deposito> deposito = JsonConvert.DeserializeObject<IEnumerable<Deposito>>(result);

                    if (deposito.Any() && deposito.FirstOrDefault().IdDeposito == -1)
                    {
                        await Pta.MensajeAsync(deposito.FirstOrDefault().Descripcion);
                    }
                    else if (!deposito.Any())
                    {
                        await Pta.MensajeAsync($"Deposito no Valido");
                    }
                    else
                        return deposito;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        /// <summary>
        /// Loads depot–company pairs from ConsDepositoEmp. As in RecibirDeposito, the sentinel is
        /// read from IdDeposito on the first row; only the message for an empty list differs.
        /// </summary>
        public static async Task<IEnumerable<DepEmpresa>> RecibirDepEmpresa()
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    var result = await cliente.GetStringAsync($"Api/Deposito/ConsDepositoEmp");
                    IEnumerable<DepEmpresa> depempresa = JsonConvert.DeserializeObject<IEnumerable<DepEmpresa>>(result);

                    if (depempresa.Any() && depempresa.FirstOrDefault().IdDeposito == -1)
                    {
                        await Pta.MensajeAsync(depempresa.FirstOrDefault().Descripcion);
                    }
                    else if (!depempresa.Any())
                    {
                        await Pta.MensajeAsync("Deposito / Empresa no Valido");
                    }
                    else
                        return depempresa;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        /// <summary>
        /// nomEmp only chooses the TipoAplicacion value sent to the server. The returned list is
        /// checked the same way as the other loaders: IdEquipo -1 marks an error row.
        /// </summary>
        public static async Task<IEnumerable<Equipo>> RecibirEquipo(string nomEmp)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();
                    string result;
                    // String == compares by value with ordinal, case-sensitive matching. Only this
                    // exact literal selects CT. Any other spelling, a different case, an empty
                    // string or null selects CW.
                    if (nomEmp == "GarsaVel") {
                        result = await cliente.GetStringAsync($"Api/Equipo/ConsEquipo?TipoAplicacion=CT");
                    }
                    else
                    {
                        result = await cliente.GetStringAsync($"Api/Equipo/ConsEquipo?TipoAplicacion=CW");
                    }
                    IEnumerable<Equipo> equipo = JsonConvert.DeserializeObject<IEnumerable<Equipo>>(result);

                    if (equipo.Any() && equipo.FirstOrDefault().IdEquipo == -1)
                    {
                        await Pta.MensajeAsync(equipo.FirstOrDefault().Descripcion);
                    }
                    else if (!equipo.Any())
                    {
                        await Pta.MensajeAsync("No se encontraron Equipos para Wms");
                    }
                    else
                        return equipo;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        /// <summary>
        /// Closes a task. param is appended exactly as given, without CambiarString, so the caller
        /// must supply a URL-safe, semicolon-joined value. RespGenerica replies use Id -1 for an
        /// error, with the text in Desc.
        /// </summary>
        public static async Task<IEnumerable<RespGenerica>> CerrarTarea(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    var result = await cliente.GetStringAsync($"Api/WmsTarea/CerrarTarea?Params=" + param);
                    IEnumerable<RespGenerica> respuesta = JsonConvert.DeserializeObject<IEnumerable<RespGenerica>>(result);

                    if (respuesta.Any() && respuesta.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Desc);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Cerrar Tarea");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        /// <summary>
        /// Looks up an article's fixed location. The raw param string is passed straight through
        /// and the RespGenerica Id/Desc convention applies. An empty reply gets its own fixed
        /// message.
        /// </summary>
        public static async Task<IEnumerable<RespGenerica>> ConsArtUbicFija(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    var result = await cliente.GetStringAsync($"Api/Ubicacion/ConsArtDepUbicacion?Params=" + param);
                    IEnumerable<RespGenerica> respuesta = JsonConvert.DeserializeObject<IEnumerable<RespGenerica>>(result);

                    if (respuesta.Any() && respuesta.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Desc);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Consultar Ubicacion Fija del Articulo");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<LpnPallet>> CrearLpnPallet(bool EsLpn)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Builds Params from the shared session values and the flag. For example,
                    // IdDeposito 3, IdTienda 2, EsLpn true and IdEmpresa 1 give "3;2;True;1",
                    // because bool.ToString renders True/False with a capital letter.
                    var param = Psi.IdDeposito + ";" + Psi.IdTienda + ";" + EsLpn + ";" + Psi.IdEmpresa;
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/CrearIdLpnPallet?Params={param}");
                    IEnumerable<LpnPallet> lpnpallet = JsonConvert.DeserializeObject<IEnumerable<LpnPallet>>(result);

                    // A JSON null reply skips every branch below and returns null without a
                    // message. The other GET methods instead reach Any() on null and report an
                    // ArgumentNullException.
                    if (lpnpallet != null)
                    {
                        if (lpnpallet.Any() && lpnpallet.FirstOrDefault().Id == -1)
                        {
                            // For LpnPallet replies, the error text of the -1 sentinel comes from
                            // LpnPll, not from a description field.
                            await Pta.MensajeAsync(lpnpallet.FirstOrDefault().LpnPll);
                        }
                        else if (!lpnpallet.Any())
                        {
                            // The message for an empty reply names what was requested: "Error al
                            // Crear LPN" when EsLpn is true, otherwise "Error al Crear Pallet".
                            string textoMens = "";
                            if(EsLpn == true) 
                            { 
                                textoMens = "LPN";
                            }
                            else
                            {
                                textoMens = "Pallet";
                            }
                            await Pta.MensajeAsync($"Error al Crear " + textoMens);
                        }
                        else
                            return lpnpallet;
                    }
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<LpnPallet>> CerrarLpnIngreso(int IdDoc, string IdLPN)
        {            
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Sends six fields in this order: document, LPN, current user, company, device
                    // and LargoBase. IdLPN is inserted as given, without CambiarString. Only this
                    // closing call for inbound LPNs adds LargoBase.
                    var param = IdDoc + ";" + IdLPN + ";" + Psi.UsuActual + ";" + Psi.IdEmpresa + ";" + Psi.IdEquipo + ";" + Psi.LargoBase;
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/CerrarLpnIngreso?Params={param}");
                    IEnumerable<LpnPallet> lpnpallet = JsonConvert.DeserializeObject<IEnumerable<LpnPallet>>(result);

                    if (lpnpallet.Any() && lpnpallet.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(lpnpallet.FirstOrDefault().LpnPll);
                    }
                    else if (!lpnpallet.Any())
                    {
                        await Pta.MensajeAsync($"Error al Cerrar LPN");
                    }
                    else
                        return lpnpallet;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<LpnPallet>> CerrarLpnEgreso(int IdDoc, string IdLPN)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // The outbound close sends only three fields: document, LPN and current user.
                    // For example, 40, "L9" and user 7 give "40;L9;7". Company and device are not
                    // sent, unlike the Abrir methods.
                    var param = IdDoc + ";" + IdLPN + ";" + Psi.UsuActual;
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/CerrarLpnEgreso?Params={param}");
                    IEnumerable<LpnPallet> lpnpallet = JsonConvert.DeserializeObject<IEnumerable<LpnPallet>>(result);

                    if (lpnpallet.Any() && lpnpallet.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(lpnpallet.FirstOrDefault().LpnPll);
                    }
                    else if (!lpnpallet.Any())
                    {
                        await Pta.MensajeAsync($"Error al Cerrar LPN");
                    }
                    else
                        return lpnpallet;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<LpnPallet>> AbrirLpnEgreso(int IdDoc, string IdLPN)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Reopening an outbound LPN sends five fields: document, LPN, user, company
                    // and device. The reply follows the LpnPallet convention, with Id -1 and the
                    // text in LpnPll.
                    var param = IdDoc + ";" + IdLPN + ";" + Psi.UsuActual + ";" + Psi.IdEmpresa + ";" + Psi.IdEquipo;
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/AbrirLpnEgreso?Params={param}");
                    IEnumerable<LpnPallet> lpnpallet = JsonConvert.DeserializeObject<IEnumerable<LpnPallet>>(result);

                    if (lpnpallet.Any() && lpnpallet.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(lpnpallet.FirstOrDefault().LpnPll);
                    }
                    else if (!lpnpallet.Any())
                    {
                        await Pta.MensajeAsync($"Error al Abrir LPN");
                    }
                    else
                        return lpnpallet;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<LpnPallet>> AbrirLpnIngreso(int IdDoc, string IdLPN)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Uses the same five fields as AbrirLpnEgreso, against the inbound endpoint.
                    // Unlike CerrarLpnIngreso, it does not append LargoBase.
                    var param = IdDoc + ";" + IdLPN + ";" + Psi.UsuActual + ";" + Psi.IdEmpresa + ";" + Psi.IdEquipo;
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/AbrirLpnIngreso?Params={param}");
                    IEnumerable<LpnPallet> lpnpallet = JsonConvert.DeserializeObject<IEnumerable<LpnPallet>>(result);

                    if (lpnpallet.Any() && lpnpallet.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(lpnpallet.FirstOrDefault().LpnPll);
                    }
                    else if (!lpnpallet.Any())
                    {
                        await Pta.MensajeAsync($"Error al Abrir LPN");
                    }
                    else
                        return lpnpallet;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        /// <summary>
        /// Params goes to the server unencoded. The reply uses the LpnPallet convention (Id -1,
        /// text in LpnPll), and an empty list counts as a failed search.
        /// </summary>
        public static async Task<IEnumerable<LpnPallet>> MaxLpn(string Params)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    var result = await cliente.GetStringAsync($"Api/WmsTarea/MaxLpn?Params=" + Params);
                    IEnumerable<LpnPallet> lpnpallet = JsonConvert.DeserializeObject<IEnumerable<LpnPallet>>(result);

                    if (lpnpallet.Any() && lpnpallet.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(lpnpallet.FirstOrDefault().LpnPll);
                    }
                    else if (!lpnpallet.Any())
                    {
                        await Pta.MensajeAsync($"Error al Buscar LPN");
                    }
                    else
                        return lpnpallet;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<Articulo>> ConsArtStk(int IdEmp, int IdDep, int IdTienda, string IdArt, string Campos, string PorParte, bool StkLocal)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Only the article id is percent-encoded here. Campos, PorParte and the other
                    // values go into the string as given.
                    IdArt = CambiarString(IdArt);
                    // Ends with Psi.IdDeposito even though IdDep is also a field, so both depot
                    // values reach the server. Example: 1, 3, 2, "A/1", "x", "N", false and
                    // Psi.IdDeposito 3 give "1;3;2;A%2F1;x;N;False;3".
                    string Param = IdEmp + ";" + IdDep + ";" + IdTienda + ";" + IdArt + ";" + Campos + ";" + PorParte + ";" + StkLocal + ";" + Psi.IdDeposito;
                    var result = await cliente.GetStringAsync($"Api/Stock/ConsStock2?Params=" + Param);

                    IEnumerable<Articulo> ArticuloDatos = JsonConvert.DeserializeObject<IEnumerable<Articulo>>(result);

                    // The article model keeps its id as a string, so the sentinel is the text
                    // "-1", and its message comes from Des.
                    if (ArticuloDatos.Any() && ArticuloDatos.FirstOrDefault().IdArt == "-1")
                    {
                        await Pta.MensajeAsync(ArticuloDatos.FirstOrDefault().Des);
                    }
                    else if (!ArticuloDatos.Any())
                    {
                        await Pta.MensajeAsync($"Error al Consultar Articulo");
                    }
                    else
                    {
                        // A first row with IdArt "-2" is a warning rather than a failure. It is
                        // shown, then every row with IdArt "-2" is removed and the rest is
                        // returned. Rows -2, A1, A2 give the message plus A1 and A2. If the
                        // warning was the only row, an empty list comes back, not null.
                        if (ArticuloDatos.Any() && ArticuloDatos.FirstOrDefault().IdArt == "-2")
                        {
                            await Pta.MensajeAsync(ArticuloDatos.FirstOrDefault().Des);
                            ArticuloDatos = ArticuloDatos.Where(qr => qr.IdArt != "-2").ToList();
                        }
                        return ArticuloDatos;
                    }
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<DatosArtic>> ConsArticulo(int IdEmp, string IdArt, string PorParte)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Uses named query parameters instead of Params. IdArt is encoded, while
                    // PorParte and IdEmp are inserted as they are. A first row whose Art is "-1"
                    // carries the error text in Des.
                    IdArt = CambiarString(IdArt);
                    var result = await cliente.GetStringAsync($"Api/Articulo/ConsUnArt?IdEmp={IdEmp}&IdArt={IdArt}&PorParte={PorParte}");
                    IEnumerable<DatosArtic> ArticuloDatos = JsonConvert.DeserializeObject<IEnumerable<DatosArtic>>(result);

                    if (ArticuloDatos.Any() && ArticuloDatos.FirstOrDefault().Art == "-1")
                    {
                        await Pta.MensajeAsync(ArticuloDatos.FirstOrDefault().Des);
                    }
                    else if (!ArticuloDatos.Any())
                    {
                        await Pta.MensajeAsync($"Error al Consultar Articulo");
                    }
                    else
                        return ArticuloDatos;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<Imagen>> ConsArtImagen(int IdEmp, int IdTienda, string IdArt)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // The sentinel is Ima "-1", with its text in Des. An empty reply gets no
                    // message at all: it falls through to return null silently, the same as having
                    // no connection.
                    IdArt = CambiarString(IdArt);
                    var result = await cliente.GetStringAsync($"Api/Articulo/ConsArtImagen?IdEmp={IdEmp}&IdTie={IdTienda}&IdArt={IdArt}");
                    IEnumerable<Imagen> Imagen = JsonConvert.DeserializeObject<IEnumerable<Imagen>>(result);

                    if (Imagen.Any() && Imagen.FirstOrDefault().Ima == "-1")
                    {
                        await Pta.MensajeAsync(Imagen.FirstOrDefault().Des);
                    }
                    else if (Imagen.Any())
                        return Imagen;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<TorrinixArticulo>> ConsTorrinixArt(int IdEmp, int IdDep, string IdArt, string Ubicacion)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // IdArt is encoded, but Ubicacion is sent unencoded as IdUbicNueva. Errors
                    // come back as Id -1, with the text in Desc.
                    IdArt = CambiarString(IdArt);
                    var result = await cliente.GetStringAsync($"Api/Torrinix/ConsTorrinixArticulo?IdDep={IdDep}&IdArt={IdArt}&IdEmp={IdEmp}&IdUbicNueva={Ubicacion}");
                    IEnumerable<TorrinixArticulo> torrinix = JsonConvert.DeserializeObject<IEnumerable<TorrinixArticulo>>(result);

                    if (torrinix.Any() && torrinix.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(torrinix.FirstOrDefault().Desc);
                    }
                    else if (!torrinix.Any())
                    {
                        await Pta.MensajeAsync($"Error al Consultar Stock");
                    }
                    else
                        return torrinix;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<UbicacionDep>> ConsUbicacionDep(int IdDep, string Ubicacion, bool Controlar)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Controlar appears in the query as True or False. Ubicacion is not encoded.
                    // The location model uses the string sentinel IdUbicacion "-1", with the
                    // message in Desc.
                    var result = await cliente.GetStringAsync($"Api/Ubicacion/ConsUbicacionId?IdDeposito={IdDep}&IdUbicacion={Ubicacion}&Controlar={Controlar}");
                    IEnumerable<UbicacionDep> ubicdep = JsonConvert.DeserializeObject<IEnumerable<UbicacionDep>>(result);

                    if (ubicdep.Any() && ubicdep.FirstOrDefault().IdUbicacion == "-1")
                    {
                        await Pta.MensajeAsync(ubicdep.FirstOrDefault().Desc);
                    }
                    else if (!ubicdep.Any())
                    {
                        await Pta.MensajeAsync($"Ubicacion No existe o No pertenece al Deposito");
                    }
                    else
                        return ubicdep;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<UbicacionArt>> ConsBuscoArtUbicacion(int IdEmpresa, string IdArtUbicLPN)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // A single input value can name an article, a location or an LPN, so it is
                    // encoded before it goes in the query.
                    IdArtUbicLPN = CambiarString(IdArtUbicLPN);
                    var result = await cliente.GetStringAsync($"Api/Ubicacion/ConsBuscoArtUbicacion?IdEmpresa={IdEmpresa}&IdArtUbicLPN={IdArtUbicLPN}");
                    IEnumerable<UbicacionArt> UbicacionArt = JsonConvert.DeserializeObject<IEnumerable<UbicacionArt>>(result);

                    // There are two sentinels on IdOri. With -1, DescOri is shown as is. With -2,
                    // " No existe o No hay Stock" is appended to the value echoed back in DescOri.
                    // Both cases end in null.
                    if (UbicacionArt.Any() && UbicacionArt.FirstOrDefault().IdOri == "-1")
                    {
                        await Pta.MensajeAsync(UbicacionArt.FirstOrDefault().DescOri);
                    }
                    else if (UbicacionArt.Any() && UbicacionArt.FirstOrDefault().IdOri == "-2")
                    {
                        await Pta.MensajeAsync(UbicacionArt.FirstOrDefault().DescOri + " No existe o No hay Stock");
                    }
                    else if (!UbicacionArt.Any())
                    {
                        await Pta.MensajeAsync($"Ubicacion/LPN/Articulo no Valido");
                    }
                    else
                        return UbicacionArt;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        /// <summary>
        /// Unlike the GET methods, there is no connectivity check: the POST is attempted
        /// regardless, and failures only show in the returned string.
        /// </summary>
        public static async Task<string> TorrinixGrabarAjuste(ActualizarStock item)
        {
            try
            {
                IniciarCliente();
                // item is serialized to a UTF-8 JSON body with the application/json content type.
                var content = new StringContent(
                    JsonConvert.SerializeObject(item),
                    Encoding.UTF8,
                    "application/json"
                );
                
                var response = await cliente.PostAsync($"Api/Torrinix/TorrinixAjuste", content);
                
                if (response.IsSuccessStatusCode)
                {
                    var resultContent = await response.Content.ReadAsStringAsync();
                    if (resultContent != null)
                    {
                        // The body must itself be a JSON string literal. For example, "\"OK\""
                        // becomes OK. Any other shape makes DeserializeObject throw, and the catch
                        // below returns an empty string.
                        return JsonConvert.DeserializeObject<string>(resultContent);
                    }
                }

                // A non-success status ends here. Callers therefore see three outcomes: the
                // server's text, this fixed text, or an empty string after an exception.
                return "Error al Grabar Ajuste";
            }
            catch
            {
                // Exceptions are swallowed with no message; the empty string is the only sign of
                // them.
                return string.Empty;
            }
        }

        public static async Task<IEnumerable<ControlTareaIngreso>> ControlTareaIngreso(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    bool usvenclo;
                    // UsaVencLote is used as a flag: any value above zero sends True, and zero or
                    // a negative value sends False.
                    if (Psi.UsaVencLote > 0)
                        usvenclo = true;
                    else
                        usvenclo = false;

                    // Extends the caller's value with user, company, store and the flag, all
                    // unencoded. For example, "15" with UsuActual 7, IdEmpresa 1, IdTienda 2 and
                    // UsaVencLote 0 becomes "15;7;1;2;False".
                    param = param + ";" + Psi.UsuActual.ToString() + ";" + Psi.IdEmpresa.ToString() + ";" + Psi.IdTienda.ToString() + ";" + usvenclo.ToString();
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/ControlTareaIngreso?Params=" + param);
                    IEnumerable<ControlTareaIngreso> controltarea = JsonConvert.DeserializeObject<IEnumerable<ControlTareaIngreso>>(result);

                    // The sentinel is IdDocUnif -1, and its error text travels in EntregasCross,
                    // not in a description field.
                    if (controltarea.Any() && controltarea.FirstOrDefault().IdDocUnif == -1)
                    {
                        await Pta.MensajeAsync(controltarea.FirstOrDefault().EntregasCross);
                    }
                    else if (!controltarea.Any())
                    {
                        await Pta.MensajeAsync($"Error al Controlar Ingreso");
                    }
                    else
                        return controltarea;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<ColTareaLPNEgr>> ControlarVerificacion(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    var result = await cliente.GetStringAsync($"Api/WmsTarea/ControlarVerificacion?Params=" + param);
                    IEnumerable<ColTareaLPNEgr> controltarea = JsonConvert.DeserializeObject<IEnumerable<ColTareaLPNEgr>>(result);

                    // A first row with IdDocumento -1 or -2 has its text, held in IdArticulo,
                    // shown here.
                    if (controltarea.Any())
                    {
                        if (controltarea.FirstOrDefault().IdDocumento == -1 || controltarea.FirstOrDefault().IdDocumento == -2)
                        {
                            await Pta.MensajeAsync(controltarea.FirstOrDefault().IdArticulo);
                        }
                    }

                    // Unlike the other methods, a sentinel row does not lead to null. A -2 row
                    // returns here. A -1 row is non-empty and not -2, so it reaches the final else
                    // and is returned as well. Callers must check IdDocumento themselves.
                    if(controltarea.Any() && controltarea.FirstOrDefault().IdDocumento == -2)
                    {
                        return controltarea;
                    }
                    else if (!controltarea.Any())
                    {
                        await Pta.MensajeAsync($"Error al Controlar Verificacion");
                    }
                    else
                        return controltarea;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<ControlTareaEgreso>> ControlTareaEgreso(string param, bool conZona = false, string ubicZona = "")
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // The default ubicZona "" leaves a trailing separator, which keeps the field
                    // count fixed. For example, "10" with defaults, user 7, company 1 and store 2
                    // becomes "10;False;7;1;2;". Errors come back as Id -1, with the text in
                    // Entregas.
                    param = param + ";" + conZona.ToString() + ";" + Psi.UsuActual.ToString() + ";" + Psi.IdEmpresa.ToString() + ";" + Psi.IdTienda.ToString() + ";" + ubicZona;
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/ControlTareaEgreso?Params=" + param);
                    IEnumerable<ControlTareaEgreso> controltarea = JsonConvert.DeserializeObject<IEnumerable<ControlTareaEgreso>>(result);

                    if (controltarea.Any() && controltarea.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(controltarea.FirstOrDefault().Entregas);
                    }
                    else if (!controltarea.Any())
                    {
                        await Pta.MensajeAsync($"Error al Controlar Egreso");
                    }
                    else
                        return controltarea;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<ColTareaDet>> CargarArticuloDisponible(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Encoding runs before LargoBase is appended, so only the caller's part is
                    // escaped. Semicolons inside it survive encoding and stay as field separators.
                    param = CambiarString(param);
                    param = param + ";" + Psi.LargoBase;
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/CargarArticuloDisponible?Params=" + param);
                    IEnumerable<ColTareaDet> disponible = JsonConvert.DeserializeObject<IEnumerable<ColTareaDet>>(result);

                    // The reply is detail rows whose error sentinel is IdDocUnif -1, with its text
                    // in Descripcion.
                    if (disponible.Any() && disponible.FirstOrDefault().IdDocUnif == -1)
                    {
                        await Pta.MensajeAsync(disponible.FirstOrDefault().Descripcion);
                    }
                    else if (!disponible.Any())
                    {
                        await Pta.MensajeAsync($"Error al Consultar Disponible");
                    }
                    else
                        return disponible;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<string> GrabarCambioUbic(ObservableCollection<CambiarUbic> lineas, string param)
        {
            try
            {
                // There is no connectivity check and no IniciarCliente call. The POST uses
                // whatever client an earlier call left. If none exists yet, the
                // NullReferenceException is caught and shown below.
                var content = new StringContent(
                    JsonConvert.SerializeObject(lineas),
                    Encoding.UTF8,
                    "application/json"
                );
                // The lines travel as the JSON body, while param goes unencoded in the query
                // string.
                var response = await cliente.PostAsync($"Api/WmsTarea/GrabarCambioUbic?Params=" + param, content);
                if (response.IsSuccessStatusCode)
                {
                    var resultContent = await response.Content.ReadAsStringAsync();
                    if (resultContent != null)
                    {
                        // As in TorrinixGrabarAjuste, the success body must be a JSON string. The
                        // server's text is returned to the caller.
                        return JsonConvert.DeserializeObject<string>(resultContent);
                    }
                }
                else
                {
                    // A non-success status is reported here, and the method returns null.
                    await Pta.MensajeAsync($"Error al Grabar Cambio Ubicacion");
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RespGenerica>> GrabarAlmaUbic(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // The whole param is encoded, so reserved characters inside values are escaped
                    // while the semicolons between fields remain.
                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/GrabarAlmaUbic?Params=" + param);
                    IEnumerable<RespGenerica> respuesta = JsonConvert.DeserializeObject<IEnumerable<RespGenerica>>(result);

                    if (respuesta.Any() && respuesta.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Desc);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Almacenaje");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RespGenerica>> ConsArtUbicacion(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    param = CambiarString(param);
                    // The whole param is encoded before the availability lookup. The reply follows
                    // the RespGenerica convention, with Id -1 for an error and the text in Desc.
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/ConsArtUbicacion?Params=" + param);
                    IEnumerable<RespGenerica> respuesta = JsonConvert.DeserializeObject<IEnumerable<RespGenerica>>(result);

                    if (respuesta.Any() && respuesta.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Desc);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al buscar Disponibilidad");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RespGenerica>> BuscarLPN(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // The LPN search encodes its whole param. An empty list gets its own message,
                    // and a -1 row shows Desc.
                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/BuscarLPN?Params=" + param);
                    IEnumerable<RespGenerica> respuesta = JsonConvert.DeserializeObject<IEnumerable<RespGenerica>>(result);

                    if (respuesta.Any() && respuesta.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Desc);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Buscar LPN");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RespGenerica>> LiberarTarea(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Releases a task. param is passed unencoded, and an empty reply is reported
                    // as a failure to release the user.
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/LiberarTarea?Params=" + param);
                    IEnumerable<RespGenerica> respuesta = JsonConvert.DeserializeObject<IEnumerable<RespGenerica>>(result);

                    if (respuesta.Any() && respuesta.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Desc);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Liberar Usuario");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RespGenerica>> GrabarEtiqueta(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // LargoBase is appended to the caller's value, with no encoding, and sent to
                    // GrabarEtiqTarea.
                    param = param + ";" + Psi.LargoBase;
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/GrabarEtiqTarea?Params=" + param);
                    IEnumerable<RespGenerica> respuesta = JsonConvert.DeserializeObject<IEnumerable<RespGenerica>>(result);

                    if (respuesta.Any() && respuesta.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Desc);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Etiqueta");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<ColTareaDet>> ConsColTareaDet(string filtro, bool validar, string orden)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Only filtro is encoded. orden is appended after a ";" exactly as given.
                    filtro = CambiarString(filtro);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/ConsColTareaDet?Params=" + filtro + ";" + orden);
                    IEnumerable<ColTareaDet> coltareadet = JsonConvert.DeserializeObject<IEnumerable<ColTareaDet>>(result);

                    // A sentinel row is reported whatever validar is.
                    if (coltareadet.Any() && coltareadet.FirstOrDefault().IdDocUnif == -1)
                    {
                        await Pta.MensajeAsync(coltareadet.FirstOrDefault().Descripcion);
                    }
                    else if (!coltareadet.Any() && validar == true)
                    {
                        await Pta.MensajeAsync($"No se encontro Detalle");
                    }
                    else
                        return coltareadet;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<ColTareaDet>> ConsDetalleTarea(string param, string idUbic)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // idUbic is joined before encoding, so both parts are escaped, unlike
                    // ConsColTareaDet where the second part stays raw.
                    param = param + ";" + idUbic;
                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/ConsDetalleTarea?Params=" + param);
                    IEnumerable<ColTareaDet> coltareadet = JsonConvert.DeserializeObject<IEnumerable<ColTareaDet>>(result);

                    if (coltareadet.Any() && coltareadet.FirstOrDefault().IdDocUnif == -1)
                    {
                        await Pta.MensajeAsync(coltareadet.FirstOrDefault().Descripcion);
                    }
                    else if (!coltareadet.Any())
                    {
                        await Pta.MensajeAsync($"No se encontro Detalle");
                    }
                    else
                        return coltareadet;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<ColTareaLPNEgr>> ConsColTareaLPNEgr(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Uses the same row shape as ControlarVerificacion (IdDocumento sentinel, text
                    // in IdArticulo). Here, though, a -1 row ends in null like the other methods.
                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/ConsColTareaLPNEgr?Params=" + param);
                    IEnumerable<ColTareaLPNEgr> coltareaLpnegr = JsonConvert.DeserializeObject<IEnumerable<ColTareaLPNEgr>>(result);

                    if (coltareaLpnegr.Any() && coltareaLpnegr.FirstOrDefault().IdDocumento == -1)
                    {
                        await Pta.MensajeAsync(coltareaLpnegr.FirstOrDefault().IdArticulo);
                    }
                    else if (!coltareaLpnegr.Any())
                    {
                        await Pta.MensajeAsync($"No se encontro Verificacion o No tiene LPN");
                    }
                    else
                        return coltareaLpnegr;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<ColTarea>> ConsColTarea(int IdDocUnif, string Filtro, bool VerMens, string Tipo = "", bool ConZona = false, bool Unificado = false)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Field order: depot, type, unified document, filter, zone flag, unified flag.
                    // With Psi.IdDeposito 3, IdDocUnif 120, Filtro "P" and defaults, the value is
                    // "3;;120;P;False;False". The empty default Tipo gives an empty second field.
                    var param = Psi.IdDeposito + ";" + Tipo + ";" + IdDocUnif + ";" + Filtro + ";" + ConZona + ";" + Unificado;
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/ConsColTarea?Params={param}");
                    IEnumerable<ColTarea> coltarea = JsonConvert.DeserializeObject<IEnumerable<ColTarea>>(result);

                    if (coltarea.Any() && coltarea.FirstOrDefault().IdDocUnif == -1)
                    {
                        await Pta.MensajeAsync(coltarea.FirstOrDefault().Descripcion);
                    }
                    else if (!coltarea.Any())
                    {
                        // When VerMens is false, an empty reply returns null without a message, so
                        // the method can be used for silent existence checks.
                        if (VerMens == true)
                            await Pta.MensajeAsync($"No se encontro la Tarea");
                    }
                    else
                        return coltarea;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RespGenerica>> ConsColTareaUsu(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Looks up the user's task with a raw param. Errors use the RespGenerica Id -1
                    // / Desc convention.
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/ConsColTareaUsu?Params=" + param);
                    IEnumerable<RespGenerica> respuesta = JsonConvert.DeserializeObject<IEnumerable<RespGenerica>>(result);

                    if (respuesta.Any() && respuesta.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Desc);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Consultar Tarea del Usuario");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<DatosArtic>> GrabarLecturaIngreso(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/GrabarLecturaIngreso?Params=" + param);
                    IEnumerable<DatosArtic> respuesta = JsonConvert.DeserializeObject<IEnumerable<DatosArtic>>(result);

                    // An error needs both Art "-1" and a non-empty Resp. A -1 row whose Resp is ""
                    // is returned to the caller like data.
                    if (respuesta.Any() && respuesta.FirstOrDefault().Resp != "" && respuesta.FirstOrDefault().Art == "-1")
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Resp);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Lectura Ingreso");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<DatosArtic>> GrabarLecturaConteo(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/GrabarLecturaConteo?Params=" + param);
                    IEnumerable<DatosArtic> respuesta = JsonConvert.DeserializeObject<IEnumerable<DatosArtic>>(result);

                    // Uses the same two-part error test as GrabarLecturaIngreso, against the count
                    // endpoint. The caller's param is fully encoded first.
                    if (respuesta.Any() && respuesta.FirstOrDefault().Resp != "" && respuesta.FirstOrDefault().Art == "-1")
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Resp);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Lectura Conteo");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<DatosArtic>> GrabarLecturaTransfer(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/GrabarLecturaTransfer?Params=" + param);
                    IEnumerable<DatosArtic> respuesta = JsonConvert.DeserializeObject<IEnumerable<DatosArtic>>(result);

                    // The transfer reading uses the same Art "-1" plus non-empty Resp test. Only
                    // the endpoint and the message for an empty reply differ.
                    if (respuesta.Any() && respuesta.FirstOrDefault().Resp != "" && respuesta.FirstOrDefault().Art == "-1")
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Resp);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Lectura Transferencia");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<DatosArtic>> GrabarLecturaVerificacion(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/GrabarLecturaVerificacion?Params=" + param);
                    IEnumerable<DatosArtic> respuesta = JsonConvert.DeserializeObject<IEnumerable<DatosArtic>>(result);

                    // The verification reading uses the same two-part error test. A row with Art
                    // "-1" and an empty Resp reaches the caller.
                    if (respuesta.Any() && respuesta.FirstOrDefault().Resp != "" && respuesta.FirstOrDefault().Art == "-1")
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Resp);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Lectura Verificacion");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        /// <summary>
        /// Percent-encodes reserved URL characters so that user-typed values cannot break the query
        /// string. A null cadena throws NullReferenceException at the first Replace, and the
        /// calling method's catch handles it.
        /// </summary>
        private static string CambiarString(string cadena)
        {
            // % must be replaced first, or the % of every escape inserted later would become %25.
            // "A+B%" gives "A+B%25", then "A%2BB%25". In reverse order it would end as
            // "A%252BB%25".
            cadena = cadena.Replace("%", "%25");
            cadena = cadena.Replace("<", "%3C").Replace(">", "%3E").Replace("#", "%23");
            cadena = cadena.Replace("+", "%2B").Replace("{", "%7B").Replace("}", "%7D");
            cadena = cadena.Replace("|", "%7C").Replace("\\", "%5C").Replace("^", "%5E");
            cadena = cadena.Replace("~", "%7E").Replace("[", "%5B").Replace("]", "%5D");
            cadena = cadena.Replace("`", "%60").Replace("/", "%2F");

            // Semicolons are not in the replaced set, so the separators of joined Params values
            // pass through unchanged. Spaces, "=" and "," are also left as they are.
            cadena = cadena.Replace("?", "%3F").Replace(":", "%3A").Replace("@", "%40");
            cadena = cadena.Replace("&", "%26").Replace("$", "%24");

            return cadena;
        }

        public static async Task<IEnumerable<DatosArtic>> GrabarLecturaEgreso(string Param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    Param = CambiarString(Param);
                    var result = await cliente.GetStringAsync($"Api/WmsTarea/GrabarLecturaEgreso?Params=" + Param);
                    IEnumerable<DatosArtic> respuesta = JsonConvert.DeserializeObject<IEnumerable<DatosArtic>>(result);

                    // Unlike the other reading methods, an Art of "-1" counts as an error here
                    // even when Resp is empty.
                    if (respuesta.Any() && respuesta.FirstOrDefault().Art == "-1")
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Resp);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Lectura Egreso");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RespGenerica>> IngresoAlSistema(string usu, string contra, bool conTarj)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Each of the two credentials is encoded separately, and the card flag comes
                    // first. Example: false, "u1", "a&b" and company 1 give "False;u1;a%26b;1".
                    // Encoding keeps the & from starting a new query parameter.
                    var result = await cliente.GetStringAsync($"Api/Seguridad/IngresoAlSistema?Params={conTarj};{CambiarString(usu)};{CambiarString(contra)};{Psi.IdEmpresa}");
                    IEnumerable<RespGenerica> respuesta = JsonConvert.DeserializeObject<IEnumerable<RespGenerica>>(result);

                    if (respuesta.Any() && respuesta.FirstOrDefault().Id == -1)
                    {
                        await Pta.MensajeAsync(respuesta.FirstOrDefault().Desc);
                    }
                    else if (!respuesta.Any())
                    {
                        await Pta.MensajeAsync($"Error al Ingresar");
                    }
                    else
                        return respuesta;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RenvenixLecCab>> ExisteSlxLectCab(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/RenvenixWms/ExisteSlxLectCab?Params=" + param);
                    IEnumerable<RenvenixLecCab> cabezal = JsonConvert.DeserializeObject<IEnumerable<RenvenixLecCab>>(result);

                    // Header lookup rows use the string sentinel LectCab "-1", with the message in
                    // Descripcion.
                    if (cabezal.Any() && cabezal.FirstOrDefault().LectCab == "-1")
                    {
                        await Pta.MensajeAsync(cabezal.FirstOrDefault().Descripcion);
                    }
                    else if (!cabezal.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Buscar Cabezal Slx");
                    }
                    else
                        return cabezal;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RenvenixLecDet>> GrabarSlxLectCab(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/RenvenixWms/GrabarSlxLectCab?Params=" + param);
                    IEnumerable<RenvenixLecDet> detalle = JsonConvert.DeserializeObject<IEnumerable<RenvenixLecDet>>(result);

                    // Saving a header returns detail rows. An error needs Articulo "-1" and a
                    // non-empty NroSerie, which carries the text.
                    if (detalle.Any() && detalle.FirstOrDefault().Articulo == "-1" && detalle.FirstOrDefault().NroSerie != "")
                    {
                        await Pta.MensajeAsync(detalle.FirstOrDefault().NroSerie);
                    }
                    else if (!detalle.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Cabezal Slx");
                    }
                    else
                        return detalle;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RenvenixLecTotal>> ControlarNroSerie(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/RenvenixWms/ControlarNroSerie?Params=" + param);
                    IEnumerable<RenvenixLecTotal> detalle = JsonConvert.DeserializeObject<IEnumerable<RenvenixLecTotal>>(result);

                    // There is no sentinel id here. Any non-empty Mens on the first row is treated
                    // as a failure, shown, and turned into null. The list is returned only when
                    // that Mens equals the empty string.
                    if (detalle.Any() && detalle.FirstOrDefault().Mens != "")
                    {
                        await Pta.MensajeAsync(detalle.FirstOrDefault().Mens);
                    }
                    else if (!detalle.Any())
                    {
                        await Pta.MensajeAsync($"Error al Grabar Nro. de Serie");
                    }
                    else
                        return detalle;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<RenvenixSyCEmp>> ConsClienteSisCorp(string param)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/RenvenixWms/ConsClienteSisCorp?Params=" + param);
                    IEnumerable<RenvenixSyCEmp> cliSisCorp = JsonConvert.DeserializeObject<IEnumerable<RenvenixSyCEmp>>(result);

                    // Client rows keep IdEmp as a string. "-1" marks an error whose text is in
                    // NomEmp.
                    if (cliSisCorp.Any() && cliSisCorp.FirstOrDefault().IdEmp == "-1")
                    {
                        await Pta.MensajeAsync(cliSisCorp.FirstOrDefault().NomEmp);
                    }
                    else if (!cliSisCorp.Any())
                    {
                        await Pta.MensajeAsync($"Error al Consultar Cliente SisCorp");
                    }
                    else
                        return cliSisCorp;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<Disenio>> ConsDisenioEtiqueta()
        {
            // Checks connectivity directly instead of through Red.HayConexion. Only WiFi or
            // Cellular profiles count, so a device with just another profile, such as Ethernet,
            // gets null with no message.
            var conex = Microsoft.Maui.Networking.Connectivity.Current.ConnectionProfiles;
            if (conex.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi) || conex.Contains(Microsoft.Maui.Networking.ConnectionProfile.Cellular))
            {
                try
                {
                    // Falls back to 1 when these preference keys are missing, while CargarEtiqueta
                    // falls back to 0.
                    int IdEquipo = Preferences.Get("IdEquipo", 1);
                    int IdEmpresa = Preferences.Get("IdEmpresa", 1);

                    // Calls cliente without IniciarCliente, so an earlier method must have created
                    // it. TipoDisenio is fixed at 0. GetAsync does not throw on an error status,
                    // so that case is handled by the else branch.
                    var response = await cliente.GetAsync($"Api/ImpreEtiqueta/ConsDisenioEtiqueta?IdEmp={IdEmpresa}&IdEquipo={IdEquipo}&TipoDisenio=0");
                    if (response.IsSuccessStatusCode)
                    {
                        string jsonString = await response.Content.ReadAsStringAsync();
                        // There is no sentinel or empty-list check. Whatever list the server sends
                        // is returned, including an empty one, or null for a JSON null body.
                        return JsonConvert.DeserializeObject<IEnumerable<Disenio>>(jsonString);
                    }
                    else
                    {
                        await Pta.MensajeAsync($"Error en la respuesta: {response.StatusCode}");
                    }
                }
                catch (HttpRequestException ex)
                {
                    // An HttpRequestException shows its own Message. Every other exception is
                    // reduced to its innermost message.
                    await Pta.MensajeAsync(ex.Message);
                }
                catch (Exception ex)
                {
                    await Pta.MensajeAsync(ex.GetBaseException().Message);
                }
            }
            return null;
        }
        
        public static async Task<string> CargarEtiqueta(int IdDis, string Art, int Cant, int Leng)
        {
            var conex = Microsoft.Maui.Networking.Connectivity.Current.ConnectionProfiles;
            if (conex.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi) || conex.Contains(Microsoft.Maui.Networking.ConnectionProfile.Cellular))
            {
                try
                {
                    // Missing preference keys become 0 here, unlike the defaults of 1 in
                    // ConsDisenioEtiqueta.
                    int IdEquipo = Preferences.Get("IdEquipo", 0);
                    int IdEmpresa = Preferences.Get("IdEmpresa", 0);
                    int IdTienda = Preferences.Get("IdTienda", 0);

                    // Like ConsDisenioEtiqueta, relies on a client created earlier. Art is
                    // inserted without CambiarString.
                    var response = await cliente.GetAsync($"Api/ImpreEtiqueta/GenerarImpresionEtiqueta?IdEmp={IdEmpresa}&IdTienda={IdTienda}&IdEquipo={IdEquipo}&IdDis={IdDis}&Articulo={Art}&Cantidad={Cant}&Lenguaje={Leng}");

                    if (response.IsSuccessStatusCode)
                    {
                        string jsonString = await response.Content.ReadAsStringAsync();
                        // Removes the first and last characters, which strips the quotes around a
                        // JSON string body. A body shorter than two characters makes Substring
                        // throw, and the catch below shows that.
                        jsonString = jsonString.Substring(1, jsonString.Length - 2);
                        // Each þ character becomes a newline. For example, the body "\"AþB\""
                        // becomes AþB after trimming and then A, newline, B.
                        jsonString = jsonString.Replace("\u00fe", "\n");
                        return jsonString;
                    }
                    else
                    {
                        await Pta.MensajeAsync($"Error en la respuesta: {response.StatusCode}");
                    }
                }
                catch (HttpRequestException ex)
                {
                    await Pta.MensajeAsync(ex.Message);
                }
                catch (Exception ex)
                {
                    await Pta.MensajeAsync(ex.GetBaseException().Message);
                }
            }
            return null;
        }

        // Licencia
        public static async Task<IEnumerable<Modelos.Licencia>> ActivarLicencia(string param, string contenido)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Only param is encoded. The contenido value is appended as ContenidoEnc
                    // exactly as given.
                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/Licencia/ActivarLicencia?Params=" + param + "&ContenidoEnc=" + contenido);
                    IEnumerable<Modelos.Licencia> licencia = JsonConvert.DeserializeObject<IEnumerable<Modelos.Licencia>>(result);

                    // The licence model's Id is a string, so the sentinel is compared as "-1",
                    // with the text in Descripcion.
                    if (licencia.Any() && licencia.FirstOrDefault().Id == "-1")
                    {
                        await Pta.MensajeAsync(licencia.FirstOrDefault().Descripcion);
                    }
                    else if (!licencia.Any())
                    {
                        await Pta.MensajeAsync($"Error al Activar Licencia");
                    }
                    else
                        return licencia;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }

        public static async Task<IEnumerable<Modelos.Licencia>> VerificarLicencia(string param, string contenidoenc)
        {
            try
            {
                if (Red.HayConexion())
                {
                    IniciarCliente();

                    // Uses the same steps as ActivarLicencia against the verification endpoint.
                    // contenidoenc is appended unencoded, and an empty reply gets its own message.
                    param = CambiarString(param);
                    var result = await cliente.GetStringAsync($"Api/Licencia/VerificarLicencia?Params=" + param + "&ContenidoEnc=" + contenidoenc);
                    IEnumerable<Modelos.Licencia> licencia = JsonConvert.DeserializeObject<IEnumerable<Modelos.Licencia>>(result);

                    if (licencia.Any() && licencia.FirstOrDefault().Id == "-1")
                    {
                        await Pta.MensajeAsync(licencia.FirstOrDefault().Descripcion);
                    }
                    else if (!licencia.Any())
                    {
                        await Pta.MensajeAsync($"Error al Verificar Licencia");
                    }
                    else
                        return licencia;
                }
            }
            catch (Exception ex)
            {
                await Pta.MensajeAsync(ex.GetBaseException().Message);
            }
            return null;
        }
    }
}
