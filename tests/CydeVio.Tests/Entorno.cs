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
                visto += Dispositivo.Pantalla();
                if (visto.Contains(texto)) return visto;
            }
            throw new Xunit.Sdk.XunitException("No se ha visto \"" + texto + "\" en:\n" + visto);
        }

        public virtual void Dispose()
        {
            Anfitrion.Apaga();
            Android.Hardware.Camera.Imagen = null;
            try { Directory.Delete(Datos, true); } catch (IOException) { }
        }
    }
}
