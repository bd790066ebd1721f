/*
 * Shared base for the app tests. Each test instance boots the app on a new, randomly named
 * temporary data folder. It offers helpers to run code on the UI thread, wait for text on screen
 * and write QR images, and on disposal it shuts the app down and deletes the folder. EntornoConPc
 * also starts a local server and points Pasarela at it before booting again. Test parallelization
 * is turned off because the tests share static state such as Dispositivo, Pasarela and the camera.
 */
using System;
using System.IO;
using System.Threading;
using Android.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CydeVio.Tests
{
    /// <summary>Each test starts the app on a new device stand-in with empty data.</summary>
    public abstract class Entorno : IDisposable
    {
        protected readonly string Datos = Path.Combine(Path.GetTempPath(), "cydevio-" + Guid.NewGuid().ToString("N"));

        protected Entorno() { Dispositivo.Arranca(Datos); }

        /// <summary>
        /// Runs f on the UI thread, then waits 100 ms so the screen changes it causes settle before
        /// the caller reads them.
        /// </summary>
        protected static T Ui<T>(Func<T> f)
        {
            T r = default;
            Anfitrion.Ui(() => r = f());
            Dispositivo.Espera(100);
            return r;
        }

        protected static string EsperaPantalla(string texto, int segundos = 20)
        {
            var visto = "";
            for (var fin = DateTime.Now.AddSeconds(segundos); DateTime.Now < fin; Thread.Sleep(100))
            {
                // Captures are appended, not replaced, so a short-lived message such as a toast
                // still counts once seen; the returned text holds every capture.
                visto += Dispositivo.Pantalla();
                if (visto.Contains(texto)) return visto;
            }
            throw new Xunit.Sdk.XunitException("No se ha visto \"" + texto + "\" en:\n" + visto);
        }

        /// <summary>An image file with a QR code of that text.</summary>
        protected string Qr(string texto)
        {
            // Slashes become underscores so QR texts like "VGN3/1/2/3" make valid file names.
            var fichero = Path.Combine(Datos, texto.Replace('/', '_') + ".png");
            ServidorPasarela.EscribeQr(texto, fichero);
            return fichero;
        }

        public virtual void Dispose()
        {
            Anfitrion.Apaga();
            Android.Hardware.Camera.Imagen = null;
            // A folder that cannot be deleted is left behind instead of failing the test.
            try { Directory.Delete(Datos, true); } catch (IOException) { }
        }
    }

    /// <summary>The app paired with a desktop stand-in running on this machine.</summary>
    public abstract class EntornoConPc : Entorno
    {
        protected readonly ServidorPasarela Servidor;
        protected readonly string Pc;

        protected EntornoConPc()
        {
            Pc = Path.Combine(Datos, "pc");
            Servidor = new ServidorPasarela(0, "PC-PRUEBAS", Pc);
            // The pairing values are set directly, then the app is booted a second time so it
            // starts already paired with this server.
            Pasarela.Ip = "127.0.0.1";
            Pasarela.Port = Servidor.Puerto;
            Pasarela.Maquina = "PC-PRUEBAS";
            Dispositivo.Arranca(Datos);
        }

        public override void Dispose() { Servidor.Dispose(); base.Dispose(); }
    }
}
