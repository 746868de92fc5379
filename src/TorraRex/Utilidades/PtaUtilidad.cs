/*
 * Shows messages, confirmations and text prompts on the app's main page. The two message methods
 * vibrate for one second before showing the alert.
 */
namespace TorraRex.Utilidades
{
    public class Pta
    {
        public static async Task MensajeAsync(string text)
        {
            Vibration.Default.Vibrate(1000);
            if (Application.Current.MainPage != null)
            {
                await (Application.Current.MainPage).DisplayAlert("", text, "Aceptar");
            }


        }
        public static void Mensaje(string text)
        {
            Vibration.Default.Vibrate(1000);
            // The alert task is not awaited, so this returns as soon as the alert is shown,
            // without waiting for Aceptar.
            Application.Current.MainPage.DisplayAlert("", text, "Aceptar");

        }

        public static async Task<bool> Pregunta(string text)
        {
            // True when the user taps Aceptar, false for Cancelar.
            return await Application.Current.MainPage.DisplayAlert("", text, "Aceptar", "Cancelar");
        }

        public static async Task<string> PedirTexto(string text)
        {
            // Returns null if the user cancels the prompt.
            return await Application.Current.MainPage.DisplayPromptAsync("Ingresar", text);
        }

    }
}
