using System.IO;
using System.Threading;
using Xunit;

namespace CydeVio.Tests
{
    public class ValesTests : Entorno
    {
        readonly ServidorPasarela Servidor;

        public ValesTests()
        {
            Servidor = new ServidorPasarela(0, "PC-PRUEBAS", Path.Combine(Datos, "pc"));
            Pasarela.Ip = "127.0.0.1";
            Pasarela.Port = Servidor.Puerto;
            Pasarela.Maquina = "PC-PRUEBAS";
            Dispositivo.Arranca(Datos);
        }

        public override void Dispose() { Servidor.Dispose(); base.Dispose(); }

        string Vale(string texto)
        {
            var fichero = Path.Combine(Datos, texto.Replace('/', '_') + ".png");
            ServidorPasarela.EscribeQr(texto, fichero);
            return fichero;
        }

        [Fact]
        public void CadaValeSeIntroduceUnaVezYSuRespuestaSeMuestra()
        {
            Dispositivo.Orden("toca ImageButtonVales");
            Assert.Contains("== ZxingActivity ==", Dispositivo.Pantalla());
            Dispositivo.Orden("camara " + Vale("VGN3/12/345/6789"));
            EsperaPantalla("Toast: Vale 12/345/6789 introducido");
            Thread.Sleep(1000);
            Dispositivo.Orden("camara " + Vale("VGN3/1/22/333"));
            EsperaPantalla("Toast: Vale 1/22/333 introducido");
            Assert.Equal(new[] { "12/345/6789", "1/22/333" }, Servidor.Vales);

            Dispositivo.Orden("atras");
            Assert.Contains("ImageButtonVales enabled=True", Dispositivo.Pantalla());
        }

        [Fact]
        public void LosCodigosAjenosNoSeIntroducenYUnErrorNoAbreElEscaner()
        {
            Dispositivo.Orden("toca ImageButtonVales");
            Dispositivo.Orden("camara " + Vale("VGN2/1/2/3"));
            Dispositivo.Orden("camara " + Vale("VGN3/1/2"));
            Dispositivo.Orden("camara " + Vale("VGN3/1/2/3/4"));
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
