/*
 * Main launcher screen with six buttons. Four of them are enabled only while Pasarela reports the
 * device as associated; Config and Actualizar always stay enabled. The photo and document buttons
 * first check with Pasarela, then open the capture screen with a document group number. The
 * voucher button runs a continuous barcode scan that sends each new valid code to Pasarela. The
 * config button scans a setup QR code, stores its key=value pairs, resets Pasarela and pings it,
 * then refreshes the button state. During any scan, a background thread triggers autofocus every 3
 * seconds until a flag says the scan is over.
 */
using System;

using Android.OS;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using Android.Graphics;

using Android.Net;
using Android.Util;
using Android.Content.PM;
using PasarelaTcp;
using INativeWrapper;



namespace CydeVio
{
    [Activity(Label = "CydeVio", MainLauncher = true, Icon = "@drawable/icon", Theme = "@android:style/Theme.NoTitleBar", ScreenOrientation = ScreenOrientation.Sensor)]
    public class MenuPrincipal : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The layout must define all six button ids, or the casts and event hookups below
            // fail.
            SetContentView(Resource.Layout.MenuPrincipal);
            ImageButton ImageButtonDni;
            ImageButton ImageButtonFoto;
            ImageButton ImageButtonDoc;
            ImageButton ImageButtonVales;
            ImageButton ImageButtonConfig;
            ImageButton ImageButtonActualizar;

            ImageButtonDni = (ImageButton)FindViewById(Resource.Id.ImageButtonDni);
            ImageButtonFoto = (ImageButton)FindViewById(Resource.Id.ImageButtonFoto);
            ImageButtonDoc = (ImageButton)FindViewById(Resource.Id.ImageButtonDoc);
            ImageButtonVales = (ImageButton)FindViewById(Resource.Id.ImageButtonVales);
            ImageButtonConfig = (ImageButton)FindViewById(Resource.Id.ImageButtonConfig);
            ImageButtonActualizar = (ImageButton)FindViewById(Resource.Id.ImageButtonActualizar);

            ImageButtonDni.Click += new EventHandler(ImageViewDni_Click);
            ImageButtonFoto.Click += new EventHandler(ImageViewFoto_Click);
            ImageButtonDoc.Click += new EventHandler(ImageViewDoc_Click);
            ImageButtonVales.Click += new EventHandler(ImageViewVales_Click);
            ImageButtonConfig.Click += new EventHandler(ImageViewConfig_Click);
            ImageButtonActualizar.Click += new EventHandler(ImageViewActualizar_Click);

            // The views stay in the layout after these wrappers are disposed; EstadoBotones looks
            // them up again by id.
            ImageButtonDni.Dispose();
            ImageButtonFoto.Dispose();
            ImageButtonDoc.Dispose();
            ImageButtonVales.Dispose();
            ImageButtonConfig.Dispose();
            ImageButtonActualizar.Dispose();

            EstadoBotones();
        }

        /// <summary>
        /// Config and Actualizar are left alone, so the user can always associate or update.
        /// </summary>
        private void EstadoBotones()
        {
            ImageButton ImageButtonDni;
            ImageButton ImageButtonFoto;
            ImageButton ImageButtonDoc;
            ImageButton ImageButtonVales;

            ImageButtonDni = (ImageButton)FindViewById(Resource.Id.ImageButtonDni);
            ImageButtonFoto = (ImageButton)FindViewById(Resource.Id.ImageButtonFoto);
            ImageButtonDoc = (ImageButton)FindViewById(Resource.Id.ImageButtonDoc);
            ImageButtonVales = (ImageButton)FindViewById(Resource.Id.ImageButtonVales);
            bool Act = Pasarela.Asociado;
            ImageButtonDni.Enabled = Act;
            ImageButtonFoto.Enabled = Act;
            ImageButtonDoc.Enabled = Act;
            ImageButtonVales.Enabled = Act;

            // Enabled buttons are fully opaque, while disabled ones are drawn at 40% opacity as a
            // visual cue.
            float Opacidad = Act ? 1 : 0.4f;
            ImageButtonDni.Alpha = Opacidad;
            ImageButtonFoto.Alpha = Opacidad;
            ImageButtonDoc.Alpha = Opacidad;
            ImageButtonVales.Alpha = Opacidad;

            ImageButtonDni.Dispose();
            ImageButtonFoto.Dispose();
            ImageButtonDoc.Dispose();
            ImageButtonVales.Dispose();
        }

        private async void ImageViewDni_Click(object sender, EventArgs e)
        {
            // This path makes no Pasarela check and opens the ID reader screen directly.
            Comun.ShowWait();
            Comun.ShowWaitClose();
            Intent sintent = new Intent(this, typeof(CydeVio.LectorDni.SelDni));
            StartActivity(sintent);

            Comun.ShowWaitClose();
        }

        private async void ImageViewFoto_Click(object sender, EventArgs e)
        {
            Comun.ShowWait();
            // Group 1 is passed to Captura when Pasarela allows it. The wait dialog is closed on
            // both paths, and the second close does nothing.
            if (await Pasarela.enDetallesFoto())
            {
                Comun.ShowWaitClose();
                Intent sintent = new Intent(this, typeof(CydeVio.LectorDni.Captura));
                sintent.PutExtra("TipoGrupoDoc", 1);
                sintent.PutExtra("nInfoDoc", 0); 
                StartActivity(sintent);
            }
            Comun.ShowWaitClose();
        }

        private async void ImageViewDoc_Click(object sender, EventArgs e)
        {
            Comun.ShowWait();
            // Same flow as the photo button, but after the enDocumentos check and with group 2.
            if (await Pasarela.enDocumentos())
            {
                Comun.ShowWaitClose();
                Intent sintent = new Intent(this, typeof(CydeVio.LectorDni.Captura));
                sintent.PutExtra("TipoGrupoDoc", 2);
                sintent.PutExtra("nInfoDoc", 0);
                StartActivity(sintent);
            }
            Comun.ShowWaitClose();
        }

        /// <summary>
        /// Holds the last scanned voucher text, so a code seen again on each 300 ms scan cycle is
        /// sent only once. It is not cleared between scanner sessions, so the same code in a later
        /// session is ignored too.
        /// </summary>
        private string Lastresult = "";
        /// <summary>
        /// True while the continuous voucher scanner is open. The autofocus loop reads it, and
        /// OnResume clears it and puts back sensor orientation once the scanner has closed.
        /// </summary>
        private bool EnScanerVales = false;

        protected override void OnResume()
        {
            base.OnResume();
            if (EnScanerVales)
            {
                EnScanerVales = false;
                RequestedOrientation = ScreenOrientation.Sensor;
            }
        }

        private async void ImageViewVales_Click(object sender, EventArgs e)
        {
            Comun.ShowWait();
            if (await Pasarela.enVales())
            {
                // Portrait is locked before the scanner opens, and OnResume sets it back once the
                // scanner closes.
                RequestedOrientation = ScreenOrientation.Portrait;
                EnScanerVales = true;
                try
                {
                    ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
                    var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                    // Triggers autofocus every 3 seconds until EnScanerVales is cleared.
                    new System.Threading.Thread(()=>{
                        while(EnScanerVales && scanner != null){
                            scanner.AutoFocus();
                            System.Threading.Thread.Sleep(3000);
                        }
                    }).Start();
                    // Waits 300 ms between reads in continuous mode; AutoRotate is off because the
                    // screen is locked in portrait.
                    var options = new ZXing.Mobile.MobileBarcodeScanningOptions
                    {
                        DelayBetweenContinuousScans = 300,
                        AutoRotate = false
                    };
                    // ScanContinuously does not wait for the scan to end, so the flag and the
                    // portrait lock stay until OnResume, when the scanner has closed.
                    scanner.ScanContinuously(options, HandleValesResult);
                }
                catch
                {
                    // If setup throws, the flag and orientation are reset here so OnResume has
                    // nothing left to undo, and the exception is thrown again.
                    EnScanerVales = false;
                    RequestedOrientation = ScreenOrientation.Sensor;
                    throw;
                }
            }
            // Runs right after the scanner is launched, because the continuous scan does not wait.
            Comun.ShowWaitClose();
        }

        private async void HandleValesResult (ZXing.Result result)
        {
            if (result != null && !string.IsNullOrEmpty(result.Text)) {
                // The text is stored before the format check, so a repeated invalid code is
                // skipped silently as well.
                if (Lastresult == result.Text) {
                    return;
                }
                Lastresult = result.Text;
                
                var Datos = result.Text.Split('/');
                // Only text with exactly four slash-separated parts and a first part of "VGN3" is
                // used. For example, "VGN3/12/34/56" sends "12/34/56", while "VGN3/12/34" is
                // ignored.
                if (Datos.Length != 4 || Datos[0] != "VGN3")
                    return;

                var Resultado = await Pasarela.IntroVale(Datos[1] + "/" + Datos[2] + "/" + Datos[3]);
                // Pasarela's reply text is shown as a toast through BaseActivity.LanzaEnOtroHilo.
                BaseActivity.LanzaEnOtroHilo((Sender, e) => Comun.ShowToast(Resultado));
            }
        }


        private void ImageViewActualizar_Click(object sender, EventArgs e)
        {
            try{
                // Opens the download address in whatever app handles the view intent; if that
                // throws, the same request is tried once more.
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://www.telmevex.example/install/com.TelmevexNet.Android.CydeVio.apk")));
            }
            catch{
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://www.telmevex.example/install/com.TelmevexNet.Android.CydeVio.apk")));
            }
        }

        private void ImageViewConfig_Click(object sender, EventArgs e)
        {
            // The scan starts only if the user confirms; this dialog has no cancel handler.
            Comun.ShowPregunta("En tu ordenador, en Telmevex.Net encontraras 'Telmevex.Net Droid' en el menú  situado arriba a la derecha\n¿Deseas asociar ahora?", "Asociar", async (s, ee) =>
            {
                RequestedOrientation = ScreenOrientation.Portrait;
                // This local is captured by the autofocus thread and the finally block, which
                // stops the loop by setting it to false.
                bool EnScaner = true;
                try
                {
                    ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);
                    var scanner = new ZXing.Mobile.MobileBarcodeScanner();
                    new System.Threading.Thread(()=>{
                        while(EnScaner && scanner != null){
                            scanner.AutoFocus();
                            System.Threading.Thread.Sleep(3000);
                        }
                    }).Start();
                    var options = new ZXing.Mobile.MobileBarcodeScanningOptions
                    {
                        AutoRotate = false
                    };
                    // Unlike the voucher scan, this waits until a code is read or the scanner is
                    // closed.
                    ZXing.Result result = await scanner.Scan(options);
                    if (result != null && !string.IsNullOrEmpty(result.Text))
                    {
                        //Dejo en Campos lo que hay en result
                        var Campos = result.Text.Split('|');
                        // The expected text is "CydeVioConfig|key=value|key=value...". At least
                        // one pair must follow the marker for the settings to be saved.
                        if (Campos[0] == "CydeVioConfig" &&
                            Campos.Length >= 2)
                        {
                            INucleoStorage Almacen = new AndroidStorage();
                            for (int i = 1; i < Campos.Length; i++)
                            {
                                // A pair without "=" is skipped. Parts after a second "=" are
                                // dropped, so "a=b=c" stores "b" under "a".
                                var Dat = Campos[i].Split('=');
                                if (Dat.Length >= 2)
                                    Almacen.Write(Dat[0], Dat[1]);
                            }
                            // Drops the connection to the previous address, so the ping goes to the new one.
                            Pasarela.Reset();
                            Comun.ShowWait();
                            // The ping result decides only the wording of the message; the new
                            // settings stay saved either way.
                            if (await Pasarela.Ping())
                                Comun.ShowMessage("Asociado correctamente");
                            else
                                Comun.ShowMessage("Se ha asociado correctamente, pero no sé ha podido conectar con el pc");
                            Comun.ShowWaitClose();
                            // The buttons are refreshed because Pasarela.Asociado may have changed
                            // after the new settings.
                            EstadoBotones();
                        }
                        else
                        {
                            Comun.ShowMessage("Código QR no reconocido");
                        }
                    }
                }
                finally
                {
                    // Runs even when scanning throws, so sensor orientation comes back and the
                    // autofocus thread stops after its current sleep.
                    RequestedOrientation = ScreenOrientation.Sensor;
                    EnScaner = false;
                }
            }, null);
        }
    }
}
