/*
 * Reads the current device's name, platform, OS version, idiom, manufacturer and model from MAUI's
 * DeviceInfo as static strings. Each getter queries DeviceInfo.Current again on every access and
 * returns a fixed placeholder text when the checked value is null. Whether the device is an
 * emulator is decided once, in the static constructor, and kept in EsVirtual.
 */
using Microsoft.Maui.Devices;

namespace TorraRex.Modelos;

class InformacionDispositivo
{
    public static string NombreDispositivo
    {
        get
        {
            if (DeviceInfo.Current.Name != null)
            {
                return DeviceInfo.Current.Name;
            }
            else
            {
                return "NombreNoIdentificado";
            }
        }
    }

    public static string SistemaOperativo
    {
        get
        {
            // Platform is a DevicePlatform value, so its text form is the platform name, for
            // example "Android".
            if (DeviceInfo.Current.Platform.ToString() != null)
            {
                return DeviceInfo.Current.Platform.ToString();
            }
            else
            {
                return "SistemaOperativoNoIdentificado";
            }
        }
    }

    public static string VersionSistemaOperativo
    {
        get
        {
            if (DeviceInfo.Current.VersionString != null)
            {
                return DeviceInfo.Current.VersionString;
            }
            else
            {
                return "VersionSistemaOperativoNoIdentificado";
            }
        }
    }

    public static string TipoDispositivo
    {
        get
        {
            // Idiom turns into text such as "Phone" or "Tablet".
            if (DeviceInfo.Current.Idiom.ToString() != null)
            {
                return DeviceInfo.Current.Idiom.ToString();
            }
            else
            {
                return "TipoNoIdentificado";
            }
        }
    }

    public static string FabricanteDispositivo
    {
        get
        {
            if (DeviceInfo.Current.Manufacturer != null)
            {
                return DeviceInfo.Current.Manufacturer;
            }
            else
            {
                return "FabricanteNoIdentificado";
            }
        }
    }

    public static string ModeloDispositivo
    {
        get
        {
            if (DeviceInfo.Current.Model != null)
            {
                return DeviceInfo.Current.Model;
            }
            else
            {
                return "ModeloNoIdentificado";
            }
        }
    }

    /// <summary>
    /// The initializer sets false, but the static constructor overwrites it before any static
    /// member is first used. As a public field, other code can still reassign it.
    /// </summary>
    public static bool EsVirtual = false;

    static InformacionDispositivo()
    {
        // Only DeviceType.Virtual gives true. Physical, Unknown or any other value counts as a
        // real device.
        EsVirtual = DeviceInfo.Current.DeviceType switch
        {
            DeviceType.Physical => false,
            DeviceType.Virtual => true,
            _ => false,
        };
    }
}
