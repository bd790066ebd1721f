/*
 * Checks scanning vouchers. The scanner opens in portrait, and each QR of the form VGN3 followed
 * by three slash-separated parts is sent once, with its reply shown as a toast. Leaving restores
 * sensor orientation. Codes with another prefix or another count of parts are not sent, and a
 * server error when entering keeps the scanner closed.
 */
using System.IO;
using System.Threading;
using Android.Content.PM;
using Xunit;

namespace CydeVio.Tests
{
    public class ValesTests : EntornoConPc
    {
        [Fact]
        public void CadaValeSeIntroduceUnaVezYSuRespuestaSeMuestra()
        {
            Dispositivo.Orden("toca ImageButtonVales");
            Assert.Contains("== ZxingActivity ==", Dispositivo.Pantalla());
            Assert.Equal(ScreenOrientation.Portrait, BaseActivity.CurrentActivity.RequestedOrientation);
            Dispositivo.Orden("camara " + Qr("VGN3/12/345/6789"));
            EsperaPantalla("Toast: Vale 12/345/6789 introducido");
            Thread.Sleep(1000);
            Dispositivo.Orden("camara " + Qr("VGN3/1/22/333"));
            EsperaPantalla("Toast: Vale 1/22/333 introducido");
            // Exactly two entries, in scan order, shows that each code was sent once.
            Assert.Equal(new[] { "12/345/6789", "1/22/333" }, Servidor.Vales);

            Dispositivo.Orden("atras");
            Assert.Contains("ImageButtonVales enabled=True", Dispositivo.Pantalla());
            Assert.Equal(ScreenOrientation.Sensor, BaseActivity.CurrentActivity.RequestedOrientation);
        }

        [Fact]
        public void LosCodigosAjenosNoSeIntroducenYUnErrorNoAbreElEscaner()
        {
            Dispositivo.Orden("toca ImageButtonVales");
            Dispositivo.Orden("camara " + Qr("VGN2/1/2/3"));
            Dispositivo.Orden("camara " + Qr("VGN3/1/2"));
            Dispositivo.Orden("camara " + Qr("VGN3/1/2/3/4"));
            // Waits so that any wrongly accepted code would have reached the server before
            // checking that none did.
            Thread.Sleep(700);
            Assert.Empty(Servidor.Vales);
            Dispositivo.Orden("atras");

            Pasarela.Maquina = "OTRO-PC";
            Dispositivo.Orden("toca ImageButtonVales");
            var pantalla = EsperaPantalla("Error: este pc es PC-PRUEBAS, no OTRO-PC");
            Assert.DoesNotContain("ZxingActivity", pantalla);
        }
    }
}
