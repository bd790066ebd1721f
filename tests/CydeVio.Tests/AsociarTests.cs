/*
 * Tests pairing the app with a desktop server by scanning a QR image. A server starts on a free
 * port (port 0) with folder Datos/pc, which holds the asociar.png that is scanned. The test drives
 * the config button into the scanner, gives the camera an image and checks the screen and the
 * stored Pasarela values. A pairing must survive a restart and can be replaced by scanning another
 * server's QR. An unrelated QR, or an image with no code, must leave Pasarela.Asociado false.
 */
using System.IO;
using Xunit;

namespace CydeVio.Tests
{
    public class AsociarTests : Entorno
    {
        readonly ServidorPasarela Servidor;

        public AsociarTests() { Servidor = new ServidorPasarela(0, "PC-PRUEBAS", Path.Combine(Datos, "pc")); }

        public override void Dispose() { Servidor.Dispose(); base.Dispose(); }

        void Escanea(string imagen)
        {
            // Clears any image left on the camera, so the scanner has nothing to read until the
            // "camara" order supplies one.
            Android.Hardware.Camera.Imagen = null;
            Dispositivo.Orden("toca ImageButtonConfig");
            Dispositivo.Orden("pulsa Aceptar");
            Assert.Contains("== ZxingActivity ==", Dispositivo.Pantalla());
            Dispositivo.Orden("camara " + imagen);
        }

        [Fact]
        public void ElQrDelPcAsociaYActivaLosBotones()
        {
            Escanea(Path.Combine(Datos, "pc", "asociar.png"));
            EsperaPantalla("Asociado correctamente");
            Assert.Contains("ImageButtonDni enabled=True alpha=1", Dispositivo.Pantalla());

            Dispositivo.Orden("salir");
            // Restarting on the same data folder shows the pairing was stored, not just held in
            // memory.
            Dispositivo.Arranca(Datos);
            Assert.Equal("PC-PRUEBAS", Pasarela.Maquina);
            Assert.Equal(Servidor.Puerto, Pasarela.Port);
            Assert.Contains("ImageButtonVales enabled=True alpha=1", Dispositivo.Pantalla());

            // A second server on another free port; after its QR is scanned, Otro.Ultimo shows
            // that a request reached it with the new machine name.
            using (var Otro = new ServidorPasarela(0, "PC-DOS", Path.Combine(Datos, "pc2")))
            {
                Escanea(Path.Combine(Datos, "pc2", "asociar.png"));
                EsperaPantalla("[Diálogo] CydeVio: Asociado correctamente");
                Assert.Equal("PC-DOS", Otro.Ultimo.Maquina);
            }
        }

        [Fact]
        public void UnQrAjenoNoGuardaNadaYAtrasNoCambiaNada()
        {
            Escanea(Qr("OtraCosa|Ip=1.2.3.4"));
            EsperaPantalla("Código QR no reconocido");
            Assert.False(Pasarela.Asociado);

            Dispositivo.Orden("atras");
            Escanea(Path.Combine(Datos, "nada.png"));
            Dispositivo.Orden("atras");
            var pantalla = Dispositivo.Pantalla();
            Assert.Contains("== MenuPrincipal ==", pantalla);
            Assert.DoesNotContain("Diálogo", pantalla);
            Assert.False(Pasarela.Asociado);
        }
    }
}
