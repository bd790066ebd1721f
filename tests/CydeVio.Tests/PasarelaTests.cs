/*
 * Drives each Pasarela request against the local server. Each call must return true or the
 * server's reply text, while the server records the request, the vales and the saved files. A
 * server error, a wrong machine name or a stopped server must give false or the error text and
 * show a message on screen.
 */
using System.IO;
using System.Threading.Tasks;
using CydeVio.LectorDni;
using Xunit;

namespace CydeVio.Tests
{
    public class PasarelaTests : EntornoConPc
    {
        [Fact]
        public async Task CadaOrdenLlegaAlPcYVuelveSuRespuesta()
        {
            Assert.True(await Pasarela.Ping());
            Assert.Equal("1.0", Servidor.Ultimo.Version);
            Assert.Equal("PC-PRUEBAS", Servidor.Ultimo.Maquina);

            Assert.True(await Pasarela.enVales());
            Assert.Equal("Vale 12/345/6789 introducido", await Pasarela.IntroVale("12/345/6789"));

            Assert.True(await Pasarela.enDetallesFoto());
            // The file counter is shared across kinds: the photo is 1, the document 2 and the two
            // Nie sides 3 and 4.
            Assert.Equal("Guardado foto_1.jpg", await Pasarela.SendCamera(new byte[] { 0xFF, 0xD8, 1, 2 }));
            Assert.True(await Pasarela.enDocumentos());
            Assert.Equal("Guardado documento_2.jpg", await Pasarela.SendCamera(new byte[] { 3 }));

            // The pairing image is reused as a decodable picture for both sides.
            var Foto = Comun.decodeImage(File.ReadAllBytes(Path.Combine(Pc, "asociar.png")));
            Assert.True(await Pasarela.enAlta((int)TipoDni.Nie));
            Assert.Equal("Alta del documento de tipo 2: doc2_anverso_3.jpg y doc2_reverso_4.jpg", await Pasarela.AltaDoc(DocItem.Grupos[0][1], Foto, Foto));
            Assert.NotNull(Comun.decodeImage(File.ReadAllBytes(Path.Combine(Pc, "doc2_reverso_4.jpg"))));
        }

        [Fact]
        public async Task UnaRespuestaDeErrorOSinPcSeMuestraYDaFalse()
        {
            Assert.StartsWith("Error: no se están esperando vales", await Pasarela.IntroVale("1/2/3"));
            Assert.Empty(Servidor.Vales);

            Pasarela.Maquina = "OTRO-PC";
            Assert.False(await Pasarela.enVales());
            EsperaPantalla("Error: este pc es PC-PRUEBAS, no OTRO-PC");

            // With the server stopped, the next Ping must fail to connect.
            Servidor.Dispose();
            Assert.False(await Pasarela.Ping());
            EsperaPantalla("No se a podido conectar con tu Telmevex.Net");
        }
    }
}
