using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace PasarelaTcp
{
    /// <summary>
    /// Cliente TCP de la pasarela. Conecta en el primer envío; cada paquete y su respuesta viajan
    /// como su longitud (4 bytes) seguida de los bytes de Gzip.ZipObject.
    /// </summary>
    public class Client
    {
        /// <summary>Una conexión que no se completa en este tiempo, o que se rechaza, da TimeoutException.</summary>
        public static int SegundosConexion = 5;

        private readonly IPEndPoint Destino;
        private TcpClient Tcp;
        private readonly SemaphoreSlim Turno = new SemaphoreSlim(1, 1);

        public Client(IPAddress Ip, int Puerto)
        {
            Destino = new IPEndPoint(Ip, Puerto);
        }

        /// <summary>
        /// Cierto mientras la conexión está abierta por los dos lados.
        /// </summary>
        public bool Connected
        {
            get
            {
                var Socket = Tcp?.Client;
                return Socket != null && Socket.Connected && !(Socket.Poll(0, SelectMode.SelectRead) && Socket.Available == 0);
            }
        }

        public void Disconnect()
        {
            Tcp?.Dispose();
            Tcp = null;
        }

        public async Task<object> EnviaAsync(PaquetePasarela Paquete)
        {
            await Turno.WaitAsync();
            try
            {
                if (!Connected)
                    await ConectaAsync();
                var Flujo = Tcp.GetStream();
                await EscribeAsync(Flujo, Gzip.ZipObject(Paquete));
                return Gzip.UnzipObject(await LeeAsync(Flujo) ?? throw new IOException("El pc ha cerrado la conexión"));
            }
            catch (IOException)
            {
                Disconnect();
                throw;
            }
            finally
            {
                Turno.Release();
            }
        }

        private async Task ConectaAsync()
        {
            Disconnect();
            var Nuevo = new TcpClient(Destino.AddressFamily);
            try
            {
                using (var Plazo = new CancellationTokenSource(TimeSpan.FromSeconds(SegundosConexion)))
                    await Nuevo.ConnectAsync(Destino, Plazo.Token);
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex is SocketException)
            {
                Nuevo.Dispose();
                throw new TimeoutException("No se ha podido conectar con " + Destino, ex);
            }
            Tcp = Nuevo;
        }

        public static async Task EscribeAsync(Stream Flujo, byte[] Datos)
        {
            await Flujo.WriteAsync(BitConverter.GetBytes(Datos.Length));
            await Flujo.WriteAsync(Datos);
            await Flujo.FlushAsync();
        }

        /// <summary>Lee un mensaje entero; null si el otro lado cerró antes de empezarlo.</summary>
        public static async Task<byte[]> LeeAsync(Stream Flujo)
        {
            var Largo = new byte[4];
            if (await Flujo.ReadAtLeastAsync(Largo, 4, false) < 4)
                return null;
            var Datos = new byte[BitConverter.ToInt32(Largo)];
            await Flujo.ReadExactlyAsync(Datos);
            return Datos;
        }
    }
}
