/*
 * Tests the capture screens against a paired server. Dispara scans a QR with the given text and
 * presses the capture button once it is enabled. The files written into the server folder Pc are
 * then decoded again, which shows each photo arrived intact and under the expected name. The
 * camera must be in state "liberada" after finishing or leaving. The last test reaches the
 * non-public GetOptimalPreviewSize overloads by reflection and checks which size each picks from a
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CydeVio.LectorDni;
using Xunit;

namespace CydeVio.Tests
{
    public class CapturaTests : EntornoConPc
    {
        void Dispara(string texto)
        {
            Dispositivo.Orden("camara " + Qr(texto));
            EsperaPantalla("ButtonCaptura");
            // Polls up to 50 times at 100 ms, about 5 s, until the screen shows something enabled,
            // because the button can appear before it accepts a press.
            for (int i = 0; i < 50 && !Dispositivo.Pantalla().Contains("enabled=True"); i++) Dispositivo.Espera(100);
            Dispositivo.Orden("toca ButtonCaptura");
        }

        /// <summary>
        /// Reads the QR text of a saved file and yields null when Lee returns null.
        /// </summary>
        static string Leido(string fichero) => ZXing.Mobile.MobileBarcodeScanner.Lee(fichero)?.Text;

        [Fact]
        public void UnDniDeDosCarasLlegaAlPcConSusDosFotos()
        {
            Dispositivo.Orden("toca ImageButtonDni");
            Dispositivo.Orden("toca DNI");
            EsperaPantalla("Cámara: en vista previa 1920x1080, foto 1920x1080");
            Dispara("anverso");
            Dispara("reverso");
            // The numbers in the file names count requests: anverso is 1 and reverso 2.
            EsperaPantalla("Toast: Alta del documento de tipo 1: doc1_anverso_1.jpg y doc1_reverso_2.jpg");
            Assert.Equal("anverso", Leido(Path.Combine(Pc, "doc1_anverso_1.jpg")));
            Assert.Equal("reverso", Leido(Path.Combine(Pc, "doc1_reverso_2.jpg")));
            Assert.Contains("== SelDni ==", Dispositivo.Pantalla());
            Assert.Equal("liberada", Android.Hardware.Camera.Estado);
        }

        [Fact]
        public void CadaFotoSeEnviaConSendCamera()
        {
            Dispositivo.Orden("toca ImageButtonFoto");
            Dispara("foto1");
            EsperaPantalla("Toast: Guardado foto_1.jpg");
            Dispara("foto2");
            EsperaPantalla("Toast: Guardado foto_2.jpg");
            Assert.Equal("foto2", Leido(Path.Combine(Pc, "foto_2.jpg")));
            Dispositivo.Orden("atras");
            Assert.Equal("liberada", Android.Hardware.Camera.Estado);
        }

        [Fact]
        public void ElTamanoDeLaVistaPreviaSeEligeDeLaLista()
        {
            // A camera is opened only because the Size constructor needs one, then released at
            // once.
            var Camara = Android.Hardware.Camera.Open(0);
            Func<int, int, Android.Hardware.Camera.Size> T = (w, h) => new Android.Hardware.Camera.Size(Camara, w, h);
            Camara.Release();
            var Metodos = typeof(CapturaFragment).Assembly.GetType("CydeVio.LectorDni.Preview").GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).Where(m => m.Name == "GetOptimalPreviewSize").ToArray();
            // The Preview object is created without running its constructor, just to have an
            // instance to invoke the methods on.
            var Vista = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(Metodos[0].DeclaringType);
            // Chooses the overload by argument count: list only, list plus one number, or list
            // plus two numbers.
            Func<object[], Android.Hardware.Camera.Size> Elige = args => (Android.Hardware.Camera.Size)Metodos.First(m => m.GetParameters().Length == args.Length).Invoke(Vista, args);

            var Lista = new List<Android.Hardware.Camera.Size> { T(960, 720), T(1280, 960), T(2560, 1440), T(3840, 2160) };
            // Expected picks from 960x720, 1280x960, 2560x1440 and 3840x2160: with 1080 it is
            // height 960, with no target the largest (2160), and with 1920 and 1080 it is 1440. A
            // list of only smaller sizes yields 960, only larger sizes with 1080 yields 1440, and
            // a null list gives null.
            Assert.Equal(960, Elige(new object[] { Lista, 1080 }).Height);
            Assert.Equal(2160, Elige(new object[] { Lista }).Height);
            Assert.Equal(1440, Elige(new object[] { Lista, 1920, 1080 }).Height);
            Assert.Equal(960, Elige(new object[] { new List<Android.Hardware.Camera.Size> { T(1280, 960), T(640, 480) }, 1920, 1080 }).Height);
            Assert.Equal(1440, Elige(new object[] { new List<Android.Hardware.Camera.Size> { T(2560, 1440), T(3840, 2160) }, 1080 }).Height);
            Assert.Null(Elige(new object[] { null, 1920, 1080 }));
        }
    }
}
