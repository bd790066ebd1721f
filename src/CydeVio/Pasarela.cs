/*
 * Sends commands to the desktop program through one shared Client and keeps the desktop's address
 * (Ip, Port, Maquina) in AndroidStorage. Each command is wrapped by GetPaquetePasarela, which tags
 * it with Maquina and the app's version name, and is then sent with Cliente.EnviaAsync. The yes/no
 * commands go through FunServerBool: an empty reply or "Pong" counts as success, and any other
 * reply is passed to Comun.ShowMessage. IntroVale, SendCamera and AltaDoc return the reply as text
 * instead. Exceptions are routed to TratamientoError, except in SendCamera, which shows nothing.
 */
using Android.Graphics;
using Android.Hardware;
using Android.Runtime;
using Android.Views;
using CydeVio.LectorDni;
using PasarelaTcp;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using static Android.Media.Session.MediaSession;

namespace CydeVio
{
    class Pasarela
    {
        private static Client _Cliente;
        /// <summary>
        /// The client is recreated when it is missing or disconnected, reading Ip and Port at that
        /// moment, so a new address takes effect only on the next reconnect or Reset.
        /// IPAddress.Parse throws FormatException when Ip is empty or malformed.
        /// </summary>
        static Client Cliente
        {
            get
            {
                if (_Cliente == null || !_Cliente.Connected)
                {
                    _Cliente = new Client(IPAddress.Parse(Ip), Port);
                }
                return _Cliente;
            }
        }
        public static void Reset()
        {
            if (_Cliente != null)
            {
                _Cliente.Disconnect();
            }
            _Cliente = null;
        }


        /// <summary>
        /// True once any non-empty Ip has been stored.
        /// </summary>
        public static bool Asociado
        {
            get
            {
                return Ip != String.Empty;
            }
        }
        /// <summary>
        /// Every get and set builds a new AndroidStorage, so no value is cached here.
        /// </summary>
        public static string Ip { get { return new CydeVio.AndroidStorage().Read("Ip", ""); } set { new CydeVio.AndroidStorage().Write("Ip", value); } }
        public static string Maquina { get { return new CydeVio.AndroidStorage().Read("Maquina", ""); } set { new CydeVio.AndroidStorage().Write("Maquina", value); } }

        /// <summary>
        /// Defaults to 4040; Convert.ToInt32 throws FormatException if the stored text is not a
        /// number.
        /// </summary>
        public static int Port { get { return Convert.ToInt32(new CydeVio.AndroidStorage().Read("Port", "4040")); } set { new CydeVio.AndroidStorage().Write("Port", value.ToString()); } }

        public static async Task<bool> Ping()
        {
            return await FunServerBool("Ping");
        }

        public static async Task<bool> enAlta(int TipoDoc)
        {
            return await FunServerBool("enAlta", TipoDoc);
        }

        public static async Task<bool> enDetallesFoto()
        {
            return await FunServerBool("enDetallesFoto");
        }
        public static async Task<bool> enDocumentos()
        {
            return await FunServerBool("enDocumentos");
        }
        public static async Task<bool> enVales()
        {
            return await FunServerBool("enVales");
        }

        static void TratamientoError(Exception ex)
        {
            // Timeouts, and messages containing "on non-blocking" after position 0, get the
            // connection help text; any other exception shows its own message.
            if (ex is TimeoutException || ex.Message.IndexOf("on non-blocking") > 0)
            {
                Comun.ShowMessage("No se a podido conectar con tu Telmevex.Net.\n\nComprueba que estas conectado por wifi y que Telmevex.Net esta abierto.\n\nSi es así es muy posible que el cortafuegos y/o antivirus del pc este impidiendo la conexión");
            }
            else
                Comun.ShowMessage(ex.Message);
        }
        static async Task<bool> FunServerBool(string Cmd, object Objeto = null)
        {
            try
            {
                // Trace: a reply of "Pong" becomes "" and yields true; a reply of "Error X" is
                // shown and yields false; an exception is reported and yields false.
                string R = (await Cliente.EnviaAsync(GetPaquetePasarela(Cmd, Objeto))).ToString();
                if (R == "Pong")
                    R = "";
                if (R != string.Empty)
                {
                    Comun.ShowMessage(R);
                }
                return R == string.Empty;
            }
            catch (Exception ex)
            {
                TratamientoError(ex);
                return false;
            }


        }

        public static async Task<string> IntroVale(string NVale)
        {
            try
            {
                return (await Cliente.EnviaAsync(GetPaquetePasarela("IntroVale", NVale))).ToString();
            }
            catch (Exception ex)
            {
                TratamientoError(ex);
                // After a failure the error has already been shown, and the caller only receives
                // "".
                return "";
            }
        }

        public static async Task<string> SendCamera(byte[] bytes)
        {
            object Resultado = "";
            try
            {
                // No error message is shown here: any exception leaves Resultado as "", so the
                // caller gets an empty string.
                PaquetePasarela Paquete = GetPaquetePasarela("SendCamera", bytes);
                Resultado= await Cliente.EnviaAsync(Paquete);
            }
            catch (Exception ex)
            {
                if (ex is TimeoutException)
                    return "";
            }
            return Resultado.ToString();
        }
        public static async Task<string> AltaDoc(DocItem mDocItem, Bitmap Foto1, Bitmap Foto2)
        {
            PasarelaAltaDoc entidad = new PasarelaAltaDoc();
            entidad.TipoDoc = (int)mDocItem.TipoDni;
            // Foto1 is required: it is encoded without a null check and outside the try. Only
            // Foto2 may be null.
            entidad.Foto1 = encodeImage(Foto1);
            if (Foto2 != null)
            {
                entidad.Foto2 = encodeImage(Foto2);
            }
            object Resultado = null;
            try
            {
                Resultado = await Cliente.EnviaAsync(GetPaquetePasarela("AltaDoc", entidad));
            }
            catch (Exception ex)
            {
                TratamientoError(ex);
                return "";
            }
            return Resultado.ToString();
        }
        #region Utils
        private static byte[] encodeImage(Bitmap Bmp)
        {
            using (var stream = new MemoryStream())
            {
                // JPEG quality 80 on Android's 0 to 100 scale.
                Bmp.Compress(Bitmap.CompressFormat.Jpeg, 80, stream); // Guarda en MemoryStream
                return stream.ToArray(); // Convierte a Byte[]
            }
        }
        private static PaquetePasarela GetPaquetePasarela(string Cmd, object Objeto)
        {
            // Maquina is read from storage and the version name from BaseActivity.CurrentActivity
            // on every packet, so CurrentActivity must be set whenever a command is sent.
            return new PaquetePasarela(Cmd, Objeto) { Maquina = Maquina, Version = BaseActivity.CurrentActivity.PackageManager.GetPackageInfo(BaseActivity.CurrentActivity.PackageName, Android.Content.PM.PackageInfoFlags.MetaData).VersionName };
        }
        #endregion Utils
    }
}
