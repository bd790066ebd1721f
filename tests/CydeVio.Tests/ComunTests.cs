/*
 * Unit checks of helper code running inside the app environment. Comun conversions must fall back
 * to the given default on bad input, and NumeroMaxCercado is checked in its range and array forms.
 * AndroidStorage must keep values across new instances and a restart, and Gzip must round-trip
 * strings and objects. LanzaEnOtroHilo must run handlers on the requested thread, the density
 * helpers are checked against fixed numbers, and the input and question dialogs must pass typed
 * text and the sender to their callbacks.
 */
using System;
using System.IO;
using System.Threading;
using PasarelaTcp;
using Android.App;
using Xunit;

namespace CydeVio.Tests
{
    public class ComunTests : Entorno
    {
        [Fact]
        public void LasConversionesDanElDefectoConEntradasMalas()
        {
            Assert.Equal("ABC", Comun.MaxTam("ABCDEF", 3));
            Assert.Equal("AB", Comun.MaxTam("AB", 3));
            Assert.Equal(12, Comun.StrtoInt("12"));
            Assert.Equal(5, Comun.StrtoInt("doce", 5));
            // A null input gives 0, not the default 5 that unparsable text gets.
            Assert.Equal(0, Comun.StrtoInt(null, 5));
            Assert.Equal(7, Comun.ToInt("x", 7));
            // 2.6 becomes 3, so ToInt rounds rather than truncates.
            Assert.Equal(3, Comun.ToInt(2.6));
            var Defecto = new DateTime(2000, 1, 1);
            Assert.Equal(Defecto, Comun.ToDateTime("", Defecto));
            Assert.Equal(Defecto, Comun.ToDateTime(null, Defecto));
            // Runs through Ui on the UI thread; "3/12/2026" is read day first, as 3 December.
            Assert.Equal(new DateTime(2026, 12, 3), Ui(() => Comun.ToDateTime("3/12/2026", Defecto)));
        }

        [Fact]
        public void NumeroMaxCercadoEnSusDosFormas()
        {
            // Worked numbers for the range form with bounds 0 and 10: 7 gives 3 and 12 gives -2,
            // in both cases 10 minus the value.
            Assert.Equal(3, Comun.NumeroMaxCercado(7, 0, 10));
            Assert.Equal(-2, Comun.NumeroMaxCercado(12, 0, 10));
            // Array form: 7 among 0, 5, 10 gives 5 and 5 among 4, 6 gives 4, the largest entry not
            // above the value; an empty array returns the value itself, 9.
            Assert.Equal(5, Comun.NumeroMaxCercado(7, new[] { 0, 5, 10 }));
            Assert.Equal(4, Comun.NumeroMaxCercado(5, new[] { 4, 6 }));
            Assert.Equal(9, Comun.NumeroMaxCercado(9, new int[0]));
        }

        [Fact]
        public void AndroidStorageGuardaEntreInstanciasYArranques()
        {
            INativeWrapper.INucleoStorage Almacen = new AndroidStorage();
            Almacen.Write("Numero", 4);
            Almacen.Write("Texto", "hola");
            Almacen.Write("Si", true);
            Almacen.Write("Borrar", "x");
            Almacen.Remove("Borrar");
            // Rebooting between the writes and the reads proves the values were persisted; the
            // removed key must fall back to its default "no".
            Dispositivo.Arranca(Datos);
            Almacen = new AndroidStorage();
            Assert.Equal(4, Almacen.Read("Numero", 0));
            Assert.Equal("hola", Almacen.Read("Texto", ""));
            Assert.True(Almacen.Read("Si", false));
            Assert.Equal("no", Almacen.Read("Borrar", "no"));
        }

        [Fact]
        public void GzipDevuelveLoQueComprime()
        {
            // Non-ASCII characters check that the string round-trip keeps its encoding.
            Assert.Equal("ñandú €", Gzip.Unzip(Gzip.Zip("ñandú €")));
            var Alta = (PasarelaAltaDoc)Gzip.UnzipObject(Gzip.ZipObject(new PasarelaAltaDoc { TipoDoc = 3, Foto1 = new byte[] { 1, 2 } }));
            Assert.Equal(3, Alta.TipoDoc);
            Assert.Equal(new byte[] { 1, 2 }, Alta.Foto1);
            Assert.Null(Alta.Foto2);
            // Zipping null must yield null rather than throw.
            Assert.Null(Gzip.ZipObject(null));
        }

        [Fact]
        public void LanzaEnOtroHiloEjecutaElManejadorEnElHiloPedido()
        {
            string EnUi = null, Fuera = null;
            // With no delay the handler must run on the thread named "main"; with 50 ms and false
            // it must run elsewhere. The 1 s sleep lets both finish before the checks.
            BaseActivity.LanzaEnOtroHilo((s, e) => EnUi = Thread.CurrentThread.Name);
            BaseActivity.LanzaEnOtroHilo(50, false, (s, e) => Fuera = Thread.CurrentThread.Name);
            Thread.Sleep(1000);
            Assert.Equal("main", EnUi);
            Assert.NotEqual("main", Fuera);
        }

        [Fact]
        public void LasMedidasDePantallaSeEscalanConElDispositivo()
        {
            var Actividad = BaseActivity.CurrentActivity;
            // Fixed values for this device at 480 dpi: 100 sp is 112 by SpToRl, and 10 px is 30 by
            // PxToSp and 34 by PxToRl.
            Assert.Equal(112, Actividad.SpToRl(100));
            Assert.Equal(480, Actividad.DensityDpi);
            Assert.Equal(30, Actividad.PxToSp(10));
            Assert.Equal(34, Actividad.PxToRl(10));
        }

        [Fact]
        public void LosDialogosDevuelvenLoQueSeEscribeYPulsa()
        {
            object Escrito = null, Respuesta = null;
            // The prompt is opened on the UI thread; its callback receives the typed text as its
            // first argument.
            Anfitrion.Ui(() => Comun.ShowInputPrompt("¿Nombre?", "Prueba", (s, e) => Escrito = s));
            Dispositivo.Orden("escribe Ana");
            Dispositivo.Orden("pulsa Aceptar");
            Assert.Equal("Ana", Escrito);

            // Cancel must call the second handler with the given sender "remitente" and close the
            // dialog.
            Anfitrion.Ui(() => Comun.ShowPregunta("¿Seguro?", "Prueba", (s, e) => Respuesta = "si", (s, e) => Respuesta = s, "remitente"));
            Dispositivo.Orden("pulsa Cancelar");
            Assert.Equal("remitente", Respuesta);
            Assert.DoesNotContain("Diálogo", Dispositivo.Pantalla());
        }
    }
}
