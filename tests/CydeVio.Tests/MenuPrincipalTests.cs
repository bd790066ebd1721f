/*
 * Checks the main menu with no pairing: only config and update are enabled, and the other four are
 * disabled at alpha 0.4. Tapping a disabled one changes nothing and opens no dialog, update opens
 * an https link, and back on the menu closes the app, with Orden returning false.
 */
using Xunit;

namespace CydeVio.Tests
{
    public class MenuPrincipalTests : Entorno
    {
        [Fact]
        public void SinAsociarSoloConfigYActualizarFuncionan()
        {
            var pantalla = Dispositivo.Pantalla();
            foreach (var boton in new[] { "Dni", "Foto", "Doc", "Vales" })
                Assert.Contains("ImageButton" + boton + " enabled=False alpha=0.4", pantalla);
            Assert.Contains("ImageButtonConfig enabled=True alpha=1", pantalla);
            Assert.Contains("ImageButtonActualizar enabled=True alpha=1", pantalla);

            Dispositivo.Orden("toca ImageButtonDni");
            Assert.Contains("== MenuPrincipal ==", pantalla = Dispositivo.Pantalla());
            Assert.DoesNotContain("Diálogo", pantalla);

            Dispositivo.Orden("toca ImageButtonActualizar");
            Assert.Contains("Abre: android.intent.action.VIEW https://", Dispositivo.Pantalla());

            Assert.False(Dispositivo.Orden("atras"));
            Assert.Contains("La aplicación está cerrada", Dispositivo.Pantalla());
        }
    }
}
