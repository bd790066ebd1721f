using System;
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Widget;

namespace CydeVio.LectorDni
{
    /// <summary>
    /// Captura con la cámara el documento elegido por TipoGrupoDoc y nInfoDoc. En el grupo 0 se
    /// captura el anverso y, si lo tiene, el reverso, y se dan de alta con Pasarela.AltaDoc. En
    /// los grupos 1 y 2 cada foto se envía con Pasarela.SendCamera y se pueden seguir haciendo
    /// fotos hasta volver atrás.
    /// </summary>
    [Activity(Label = "Captura", Theme = "@android:style/Theme.NoTitleBar.Fullscreen")]
    public class Captura : BaseActivity, Camera.IPictureCallback
    {
        /// <summary>
        /// El documento que se está capturando; Preview lo lee para la cámara.
        /// </summary>
        public static DocItem SelDniItem;
        /// <summary>
        /// En los documentos con Zoonado, Preview agranda la imagen de la cámara por cada lado en
        /// su tamaño menos su tamaño dividido por este valor.
        /// </summary>
        public static float MargenesCam = 1.1f;

        private CapturaFragment Fragmento;
        private int TipoGrupoDoc;
        private Bitmap Foto1;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            TipoGrupoDoc = Intent.GetIntExtra("TipoGrupoDoc", 0);
            SelDniItem = DocItem.Grupos[TipoGrupoDoc][Intent.GetIntExtra("nInfoDoc", 0)];
            RequestedOrientation = SelDniItem.Apaisado ? ScreenOrientation.Landscape : ScreenOrientation.Portrait;
            SetContentView(Resource.Layout.Captura);

            Button ButtonCaptura = (Button)FindViewById(Resource.Id.ButtonCaptura);
            ButtonCaptura.Text = TextoBoton();
            ButtonCaptura.Enabled = false;
            ButtonCaptura.Click += new EventHandler(ButtonCaptura_Click);

            Fragmento = new CapturaFragment();
            FragmentManager.BeginTransaction().Add(Resource.Id.FrameLayoutCamara, Fragmento).Commit();
            FragmentManager.ExecutePendingTransactions();
            // El botón se activa cuando la cámara ya muestra la imagen.
            Fragmento.SetOnStartPreview((sender, e) => ButtonCaptura.Enabled = true);
        }

        private string TextoBoton()
        {
            if (!SelDniItem.DosCaras)
                return "Capturar " + SelDniItem.Nombre;
            return (Foto1 == null ? "Capturar anverso " : "Capturar reverso ") + SelDniItem.Nombre;
        }

        private void ButtonCaptura_Click(object sender, EventArgs e)
        {
            ((Button)sender).Enabled = false;
            Fragmento.mCamera.TakePicture(null, null, this);
        }

        public async void OnPictureTaken(byte[] data, Camera camera)
        {
            Button ButtonCaptura = (Button)FindViewById(Resource.Id.ButtonCaptura);
            // Tras hacer la foto la cámara detiene la vista previa.
            if (Fragmento.mCamera != null)
                Fragmento.mCamera.StartPreview();

            if (TipoGrupoDoc != 0)
            {
                string Resultado = await Pasarela.SendCamera(data);
                if (Resultado != string.Empty)
                    Comun.ShowToast(Resultado);
            }
            else if (Foto1 == null && SelDniItem.DosCaras)
            {
                Foto1 = Comun.decodeImage(data);
                AddReciclar(Foto1);
            }
            else
            {
                Bitmap Foto = Comun.decodeImage(data);
                AddReciclar(Foto);
                Comun.ShowWait();
                string Resultado = Foto1 == null ? await Pasarela.AltaDoc(SelDniItem, Foto, null) : await Pasarela.AltaDoc(SelDniItem, Foto1, Foto);
                Comun.ShowWaitClose();
                Foto1 = null;
                if (Resultado != string.Empty)
                {
                    Comun.ShowToast(Resultado);
                    Finish();
                    return;
                }
            }
            ButtonCaptura.Text = TextoBoton();
            ButtonCaptura.Enabled = true;
        }
    }
}
