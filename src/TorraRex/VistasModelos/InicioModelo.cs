/*
 * Backs the start screen: it shows the user name, decides whether task entry is visible, and turns
 * a typed task code into navigation. The first three letters of the code pick a document type, and
 * the rest is converted to a number. The view model then asks ApiRest for the task; for some types
 * it also checks an ingress or egress control. It then pushes the matching page with the first
 * returned item. EnProceso is raised around each remote call, and the typed code is cleared when
 * the command finishes.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorraRex.Servicios;
using TorraRex.Utilidades;
using TorraRex.Vistas;

namespace TorraRex.VistasModelos
{
    public class InicioModelo : MvvmHelpers.BaseViewModel
    {

        bool proc;
        public bool EnProceso { get => proc; set => SetProperty(ref proc, value); }

        bool vert;
        public bool VerTarea { get => vert; set => SetProperty(ref vert, value); }

        string tarid = "";
        public string Tarea { get => tarid; set => SetProperty(ref tarid, value); }

        string nomusu;
        public string LblUsuario { get => nomusu; set => SetProperty(ref nomusu, value); }

        /// <summary>
        /// Each read of this property builds a new AsyncRelayCommand bound to IrTarea.
        /// </summary>
        public IAsyncRelayCommand TareaEnter => new AsyncRelayCommand(IrTarea);

        public InicioModelo()
        {
            LblUsuario = Psi.UsuNombre;
            // Task entry shows only when UsaUbicWMS is 1 and neither the receive-without-collector
            // nor the deliver-without-collector flag is set.
            VerTarea = Psi.UsaUbicWMS == 1 && !Psi.RecibirSinColec && !Psi.EntregarSinColec;
        }

        private async Task IrTarea()
        {
            try
            {
                // Codes shorter than 5 characters are rejected; for example "UCA1" fails here,
                // while "UCA12345" passes.
                if (Tarea == "" || Tarea.Length < 5)
                {
                    await Pta.MensajeAsync("Numero de Tarea no Valido");
                    return;
                }
                else if (Tarea.Substring(3, Tarea.Length - 3).Length > 9)
                {
                    // Reached when the part after the three-letter prefix exceeds 9 characters,
                    // such as a 13-character code whose suffix has 10.
                    await Pta.MensajeAsync("Numero de Tarea no Valido");
                    return;
                }
                // The prefix is upper-cased, so lower-case input selects the same branch; the
                // remaining characters become the numeric id through Fto.CTInt.
                string tipodoc = Tarea.Substring(0, 3).ToUpper();
                int iddoc = Fto.CTInt(Tarea.Substring(3, Tarea.Length - 3));

                // Set for every code that passes the length checks, before its type is known.
                Preferences.Set("ActSalirTAREAS", "N");

                IEnumerable<Modelos.ColTarea> coltarea = null;

                // These five prefixes share one lookup; UCA opens Almacenaje directly, while the
                // others first need a non-null ControlTareaIngreso result.
                if (tipodoc == "UCA" || tipodoc == "OCC" || tipodoc == "IMP" || tipodoc == "TRE" || tipodoc == "ORM")
                {

                    EnProceso = true;
                    coltarea = await ApiRest.ConsColTarea(iddoc, "", true);
                    EnProceso = false;

                    if (coltarea != null)
                    {
                        if (tipodoc == "UCA")
                        {
                            //CARGAR PANTALLA DE ALMACENAJE
                            await Shell.Current.Navigation.PushAsync(new Almacenaje(coltarea.FirstOrDefault()));
                        }
                        else
                        {
                            EnProceso = true;
                            var ingreso = await ApiRest.ControlTareaIngreso(iddoc.ToString());
                            EnProceso = false;

                            if (ingreso != null)
                               await Shell.Current.Navigation.PushAsync(new IngresosDet(coltarea.FirstOrDefault()));
                        }
                    }

                }
                else if (tipodoc == "ENT" || tipodoc == "OEM")
                {
                    EnProceso = true;
                    // Delivery types pass an extra "2" argument to the lookup and need a non-null
                    // ControlTareaEgreso result, whose first item goes to Egresos together with
                    // the task.
                    coltarea = await ApiRest.ConsColTarea(iddoc, "", true, "2");
                    EnProceso = false;

                    if (coltarea != null)
                    {
                        EnProceso = true;
                        var egreso = await ApiRest.ControlTareaEgreso(iddoc.ToString());
                        EnProceso = false;

                        if (egreso != null)
                           await Shell.Current.Navigation.PushAsync(new Egresos(coltarea.FirstOrDefault(), egreso.FirstOrDefault(), false));
                    }
                }
                else if (tipodoc == "UCO" || tipodoc == "UTR")
                {
                    EnProceso = true;
                    coltarea = await ApiRest.ConsColTarea(iddoc, "", true);
                    EnProceso = false;

                    if (coltarea != null)
                    {
                        // UCO opens Conteos and UTR opens Transferencias, both with the first task
                        // item.
                        if (tipodoc == "UCO")
                        {
                            //CARGAR PANTALLA DE CONTEO
                            await Shell.Current.Navigation.PushAsync(new Conteos(coltarea.FirstOrDefault()));
                        }
                        else
                        {
                            //CARGAR PANTALLA DE TRANSFERENCIAS
                            await Shell.Current.Navigation.PushAsync(new Transferencias(coltarea.FirstOrDefault()));
                        }
                    }
                }
                else
                {
                    await Pta.MensajeAsync("Tipo de Documento No Reconocido");
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation, lookup or navigation is shown to the user with
                // its message instead of propagating.
                await Pta.MensajeAsync("Error al Consultar Tarea - " + ex.Message);
            }
            finally
            {
                // Runs on every path, including rejected or unrecognised codes, so the entry is
                // emptied for the next input.
                Tarea = "";
            }
        }

        /// <summary>
        /// Message type carrying a single string value through ValueChangedMessage; it adds nothing
        /// beyond the base constructor.
        /// </summary>
        public class InicioMensaje : ValueChangedMessage<string>
        {
            public InicioMensaje(string value) :
                base(value)
            {

            }
        }
    }
}
