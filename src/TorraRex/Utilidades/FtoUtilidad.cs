/*
 * Converts text to int or short without throwing. Null, empty, malformed or out-of-range input all
 * come back as 0, so a caller cannot tell a failed parse from a real "0".
 */
namespace TorraRex.Utilidades
{
    public class Fto
    {
        public static int CTInt(string texto)
        {
            try
            {
                if (texto == null || texto == "" || texto.Length == 0)
                {
                    return 0;
                }
                else
                {
                    return Int32.Parse(texto);
                }
            }
            catch (Exception)
            {
                return 0;
            }


        }
        public static short CTShort(string texto)
        {
            try
            {
                if (texto == null || texto == "" || texto.Length == 0)
                {
                    return 0;
                }
                else
                {
                    // Int16.Parse throws OverflowException for text such as "70000", and the catch
                    // below turns that into 0.
                    return Int16.Parse(texto);
                }
            }
            catch (Exception)
            {
                return 0;
            }


        }
    }


}
