/*
 * Gets Bluetooth and location permissions, lists paired devices, and sends text to a device over
 * the serial port profile. ConsultaPermisosBluetooth runs first. It requests permissions and
 * returns the paired list, or null when the list is empty or something fails. The caller picks a
 * device and passes its address and a client to RealizaImpresion. Both methods catch exceptions,
 * report them through Pta.MensajeAsync and return null or false.
 */
using System.Net.Sockets;
using InTheHand.Net.Sockets;
using TorraRex.Modelos;
using TorraRex.Utilidades;

namespace TorraRex.Servicios;

public class ImpresionBluetooth
{   public static async Task<List<BluetoothDeviceInfo>?> ConsultaPermisosBluetooth(BluetoothClient dispositivoBluetooth)
    {
        try
        {
            // Comenzamos por las validaciones de las distintas versiones de android en especial la 12.0 y 13.0
            // Para la 12.0 en adelante son distintas las politicas de permisos
            string[] version = InformacionDispositivo.VersionSistemaOperativo.Split('.');
            // Only the text before the first dot is used, so "13.0" gives 13 and "11" gives 11.
            // Text that is not a number makes Convert.ToInt32 throw, and the catch block below
            // turns that into the permission error message and a null result.
            int vUsa = Convert.ToInt32(version[0]);
            if (vUsa >= 12)
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Bluetooth>();
                if (status != PermissionStatus.Granted)
                {
                    await Permissions.RequestAsync<Permissions.Bluetooth>();
                }
                // Location is checked after Bluetooth whatever the Bluetooth outcome was. None of
                // these permission results stops the method from going on to read paired devices.
                status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }
                // Reached when the first request ended in a state other than Granted or Denied,
                // for example Unknown; the result of this second request is not kept.
                if ((status != PermissionStatus.Granted) && (status != PermissionStatus.Denied))
                {
                    await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                }

            }
            else
            {
                PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Bluetooth>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.Bluetooth>();
                }
            }
            using BluetoothClient? propio = dispositivoBluetooth == null ? new BluetoothClient() : null;
            // When the caller passes null, the method creates its own client and disposes it on
            // return; otherwise the caller's client is used and left open.
            List<BluetoothDeviceInfo>? dispositivosEmparejados = (dispositivoBluetooth ?? propio)?.PairedDevices.ToList();
            // Only an empty list gets the message, but an empty list and a null list both end in a
            // null result for the caller.
            if (dispositivosEmparejados?.Count == 0)
            {
                await Pta.MensajeAsync("No hay dispositivos Bluetooth emparejados");
                return null;
            }
            else
            {
                return dispositivosEmparejados;
            }
        }
        catch (Exception ex)
        {
            await Pta.MensajeAsync("Error en Permisos Bluetooth, Por favor validar que los permisos de ubicación y detección de dispositivos cercanos estén activos, si el problema persiste contacte a nuestro soporte mostrando este error: " + ex.Message);
            return null;
        }
    }
    public static async Task<bool> RealizaImpresion(BluetoothClient dispositivoBluetooth, InTheHand.Net.BluetoothAddress bluetoothAddress, string strDatos)
    {
        try
        {
            // Connect throws when the device cannot be reached, which lands in a catch block and
            // yields false; the client belongs to the caller and is not closed here.
            dispositivoBluetooth.Connect(bluetoothAddress, InTheHand.Net.Bluetooth.BluetoothService.SerialPort);
            if (dispositivoBluetooth.Connected)
            {
                 
                using (NetworkStream nS = dispositivoBluetooth.GetStream())
                {
                    if (nS.CanWrite)
                    {
                        // Encoding.ASCII replaces every character outside 0–127 with '?', so
                        // accented text reaches the device altered.
                        byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes(strDatos);
                        await nS.WriteAsync(sendBytes, 0, sendBytes.Length);
                        await nS.FlushAsync();
                        // The half-second pause happens before the using block disposes the
                        // stream.
                        await Task.Delay(500);
                    }
                        
                }
                // True means the connection was made, even if CanWrite was false and nothing was
                // sent.
                return true;
            }
            else
            {
                return false;
            }
            
        }
        catch (IOException ex)
        {
            // IOException is caught ahead of Exception because C# rejects a catch for a derived
            // type placed after a catch for its base type.
            await Pta.MensajeAsync("Error de E/S: " + ex.Message);
            return false;
        }
        catch  (Exception ex)
        {   
            await Pta.MensajeAsync("Error al Realizar Impresion " + ex.Message);
            return false;
        }
    }

}
