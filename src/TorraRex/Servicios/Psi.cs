/*
 * Holds working parameters in static fields shared across the process and loads them from the
 * device Preferences store. LeerParametros pulls the parameter list from Parametro.ConsParam and
 * copies the values it recognizes into Preferences under fixed keys. It then calls
 * CargarParametros, so the fields end up reflecting what was just stored. CargarParametros can
 * also be called alone to reload the fields from whatever Preferences already holds.
 */
using TorraRex.Modelos;
using TorraRex.Utilidades;

namespace TorraRex.Servicios;


public class Psi
{
    /// <summary>
    /// Default to -1 when their key is absent; LeerParametros does not write these keys.
    /// </summary>
    public static int IdEmpresa;
    public static int IdDeposito;
    public static int IdEquipo;
    public static int IdTienda;
    /// <summary>
    /// Raw comma-separated strings; CargarParametros reads field index 1 as a start and index 2 as
    /// an end into the IniPar/FinPar pairs below.
    /// </summary>
    public static string? Parte1;
    public static string? Parte2;
    public static string? Parte3;
    public static int NroCliente;
    /// <summary>
    /// Set to one less than the start of Parte1, and 0 when Parte1 is empty.
    /// </summary>
    public static int LargoBase;
    public static int IniPar1;
    public static int IniPar2;
    public static int IniPar3;
    public static int FinPar1;
    public static int FinPar2;
    public static int FinPar3;
    /// <summary>
    /// Each of these flags is true only when its stored int is exactly 1; a missing key (default
    /// -1), 0 or any other value gives false.
    /// </summary>
    public static bool UsaVerif;
    public static bool ManejaLPN;
    public static bool RecibirSinColec;
    public static bool EntregarSinColec;
    public static int UsaVencLote;
    public static int UsuActual;
    public static string? UsuNombre;
    public static bool RMRSoloArtDeOC;
    public static int ImpEtiqueta;
    public static int UsaUbicWMS;
    public static int UbicTienda;
    /// <summary>
    /// Cleared to an empty string on every load and not read from Preferences.
    /// </summary>
    public static string? Permisos;


    public static void CargarParametros()
    {
        // NroCliente sits in Preferences as a string, because LeerParametros stores the raw value,
        // and is converted here through Fto.CTInt.
        NroCliente = Fto.CTInt(Preferences.Get("NroCliente", ""));
        IdEmpresa = Preferences.Get("IdEmpresa", -1);
        IdDeposito = Preferences.Get("IdDeposito", -1);
        IdEquipo = Preferences.Get("IdEquipo", -1);
        IdTienda = Preferences.Get("IdTienda", -1);
        Parte3 = Preferences.Get("Parte3", "");
        Parte2 = Preferences.Get("Parte2", "");
        Parte1 = Preferences.Get("Parte1", "");
        // Positions are reset before parsing, so a part that is now empty leaves 0 rather than a
        // value from an earlier load.
        LargoBase = 0;
        IniPar1 = 0; IniPar2 = 0; IniPar3 = 0;
        FinPar1 = 0; FinPar2 = 0; FinPar3 = 0;
        if (Parte1 != "")
        {
            // Example: Parte1 "A,5,8" gives IniPar1 5, FinPar1 8 and LargoBase 4, and the first
            // field is ignored. A string with fewer than three comma-separated fields makes the
            // index throw IndexOutOfRangeException.
            string[] pa = Parte1.Split(",");
            LargoBase = Fto.CTInt(pa[1]) - 1;
            IniPar1 = Fto.CTInt(pa[1]); FinPar1 = Fto.CTInt(pa[2]);
        }
        if (Parte2 != "")
        {
            string[] pa = Parte2.Split(",");
            IniPar2 = Fto.CTInt(pa[1]); FinPar2 = Fto.CTInt(pa[2]);
        }
        if (Parte3 != "")
        {
            string[] pa = Parte3.Split(",");
            IniPar3 = Fto.CTInt(pa[1]); FinPar3 = Fto.CTInt(pa[2]);
        }

        // Unlike the flags, these and UsaVencLote keep their numeric value and are 0 when unset;
        // ImpEtiqueta defaults to -1 instead.
        UsaUbicWMS = Preferences.Get("UsaUbicWMS", 0);
        UbicTienda = Preferences.Get("UbicTienda", 0);

        UsaVerif = false;
        if (Preferences.Get("UsaVerif", -1) == 1)
        {
            UsaVerif = true;
        }
        ManejaLPN = false;
        if (Preferences.Get("ManejaLPN", -1) == 1)
        {
            ManejaLPN = true;
        }
        RecibirSinColec = false;
        if (Preferences.Get("RecibirSinColec", -1) == 1)
        {
            RecibirSinColec = true;
        }
        EntregarSinColec = false;
        if (Preferences.Get("EntregarSinColec", -1) == 1)
        {
            EntregarSinColec = true;
        }
        UsaVencLote = Preferences.Get("UsaVencLote", 0);
        ImpEtiqueta = Preferences.Get("ImpEtiqueta", -1);
        RMRSoloArtDeOC = false;
        if (Preferences.Get("RMRSoloArtDeOC", -1) == 1)
            RMRSoloArtDeOC = true;
        Permisos = "";
    }

    public static void LeerParametros()
    {
        // A null result is replaced with an empty list, so Preferences is left unchanged and the
        // fields are simply reloaded.
        List<Parametro> lista = Parametro.ConsParam("", "") ?? new List<Parametro>();
        foreach (Parametro Pa in lista)
        {
            // Ids not listed are ignored; if an id repeats, the last occurrence wins because each
            // Set overwrites the key.
            switch (Pa.IdParametro)
            {
                case 32:
                    Preferences.Set("Parte1", Pa.Valor);
                    break;
                case 33:
                    Preferences.Set("Parte2", Pa.Valor);
                    break;
                case 34:
                    Preferences.Set("Parte3", Pa.Valor);
                    break;
                case 267:
                    Preferences.Set("NroCliente", Pa.Valor);
                    break;
                case 418:
                    // From here on values are stored as ints, matching the int defaults
                    // CargarParametros reads them with; the three parts and NroCliente stay
                    // strings.
                    Preferences.Set("RMRSoloArtDeOC", Fto.CTInt(Pa.Valor));
                    break;
                case 452:
                    Preferences.Set("UsaVerif", Fto.CTInt(Pa.Valor));
                    break;
                case 453:
                    Preferences.Set("ManejaLPN", Fto.CTInt(Pa.Valor));
                    break;
                case 455:
                    Preferences.Set("ImpEtiqueta", Fto.CTInt(Pa.Valor));
                    break;
                case 490:
                    Preferences.Set("UsaVencLote", Fto.CTInt(Pa.Valor));
                    break;
                case 474:
                    Preferences.Set("RecibirSinColec", Fto.CTInt(Pa.Valor));
                    break;
                case 475:
                    Preferences.Set("EntregarSinColec", Fto.CTInt(Pa.Valor));
                    break;
                case 67:
                    Preferences.Set("UbicTienda", Fto.CTInt(Pa.Valor));
                    break;
            }
        }
        // Called last so the static fields pick up the values just written; without it they would
        // keep those of the previous load.
        CargarParametros();
    }
}
