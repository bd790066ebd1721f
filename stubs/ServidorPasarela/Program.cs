// Stand-in for the desktop program the app pairs with (not the real one): listens on 127.0.0.1,
// writes its pairing QR as a PNG, prints each packet and answers it from what it carries.
// Usage: ServidorPasarela [port (4040)] [machine name (PC-PRUEBAS)] [folder (./recibido)]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using PasarelaTcp;
using SkiaSharp;
using ZXing;
using ZXing.Common;

public class ServidorPasarela : IDisposable
{
    readonly TcpListener escucha;
    readonly string carpeta;
    readonly List<TcpClient> clientes = new List<TcpClient>();
    string esperando;
    int numero;

    public string Maquina { get; }
    public int Puerto => ((IPEndPoint)escucha.LocalEndpoint).Port;
    public List<string> Vales { get; } = new List<string>();
    public PaquetePasarela Ultimo { get; private set; }

    public ServidorPasarela(int puerto, string maquina, string carpeta)
    {
        Maquina = maquina;
        this.carpeta = carpeta;
        Directory.CreateDirectory(carpeta);
        escucha = new TcpListener(IPAddress.Loopback, puerto);
        escucha.Start();
        EscribeQr("CydeVioConfig|Ip=127.0.0.1|Port=" + Puerto + "|Maquina=" + maquina, Path.Combine(carpeta, "asociar.png"));
        _ = Task.Run(Acepta);
    }

    public static void EscribeQr(string texto, string fichero)
    {
        var pixeles = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 400, Height = 400, Margin = 2 } }.Write(texto);
        using (var bitmap = new SKBitmap(new SKImageInfo(pixeles.Width, pixeles.Height, SKColorType.Bgra8888)))
        {
            System.Runtime.InteropServices.Marshal.Copy(pixeles.Pixels, 0, bitmap.GetPixels(), pixeles.Pixels.Length);
            using (var png = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(fichero, png.ToArray());
        }
    }

    async Task Acepta()
    {
        while (true)
        {
            TcpClient cliente;
            try { cliente = await escucha.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            lock (clientes) clientes.Add(cliente);
            _ = Task.Run(() => Atiende(cliente));
        }
    }

    async Task Atiende(TcpClient cliente)
    {
        using (cliente)
        using (var flujo = cliente.GetStream())
        {
            try
            {
                byte[] datos;
                while ((datos = await Client.LeeAsync(flujo)) != null)
                {
                    var paquete = (PaquetePasarela)Gzip.UnzipObject(datos);
                    string respuesta;
                    lock (this) respuesta = Responde(Ultimo = paquete);
                    Console.WriteLine("<- " + paquete.Cmd + " de " + paquete.Maquina + " (v" + paquete.Version + "): " + (respuesta == "" ? "\"\"" : respuesta));
                    await Client.EscribeAsync(flujo, Gzip.ZipObject(respuesta));
                }
            }
            catch (IOException) { }
        }
    }

    /// <summary>The answer to one packet, from what it carries and what is awaited.</summary>
    public string Responde(PaquetePasarela paquete)
    {
        if (paquete.Maquina != Maquina)
            return "Error: este pc es " + Maquina + ", no " + paquete.Maquina;
        switch (paquete.Cmd)
        {
            case "Ping":
                return "Pong";
            case "enAlta":
                if (!(paquete.Objeto is int tipo) || tipo <= 0)
                    return "Error: tipo de documento no válido";
                esperando = "Alta" + tipo;
                return "";
            case "enDetallesFoto":
            case "enDocumentos":
            case "enVales":
                esperando = paquete.Cmd;
                return "";
            case "IntroVale":
                if (esperando != "enVales")
                    return "Error: no se están esperando vales";
                Vales.Add((string)paquete.Objeto);
                File.AppendAllText(Path.Combine(carpeta, "vales.txt"), paquete.Objeto + Environment.NewLine);
                return "Vale " + paquete.Objeto + " introducido";
            case "SendCamera":
                if (esperando != "enDetallesFoto" && esperando != "enDocumentos")
                    return "Error: no se están esperando fotos ni documentos";
                return "Guardado " + Guarda(esperando == "enDocumentos" ? "documento" : "foto", (byte[])paquete.Objeto);
            case "AltaDoc":
                var alta = (PasarelaAltaDoc)paquete.Objeto;
                if (esperando != "Alta" + alta.TipoDoc)
                    return "Error: no se está esperando el alta de un documento de tipo " + alta.TipoDoc;
                var nombres = Guarda("doc" + alta.TipoDoc + "_anverso", alta.Foto1);
                if (alta.Foto2 != null)
                    nombres += " y " + Guarda("doc" + alta.TipoDoc + "_reverso", alta.Foto2);
                return "Alta del documento de tipo " + alta.TipoDoc + ": " + nombres;
            default:
                return "Error: orden desconocida " + paquete.Cmd;
        }
    }

    string Guarda(string prefijo, byte[] jpeg)
    {
        var nombre = prefijo + "_" + (++numero) + ".jpg";
        File.WriteAllBytes(Path.Combine(carpeta, nombre), jpeg);
        return nombre;
    }

    public void Dispose()
    {
        escucha.Stop();
        lock (clientes) clientes.ForEach(c => c.Dispose());
    }

    public static void Main(string[] args)
    {
        int puerto = args.Length > 0 ? int.Parse(args[0]) : 4040;
        string maquina = args.Length > 1 ? args[1] : "PC-PRUEBAS";
        string carpeta = Path.GetFullPath(args.Length > 2 ? args[2] : "recibido");
        using (var servidor = new ServidorPasarela(puerto, maquina, carpeta))
        {
            Console.WriteLine("Escuchando en 127.0.0.1:" + servidor.Puerto + " como " + maquina + "; QR de asociación: " + Path.Combine(carpeta, "asociar.png"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
