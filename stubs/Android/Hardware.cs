// Stand-in for Mono.Android's Android.Hardware.Camera: the stand-in device's one back camera.
// What it sees is an image file chosen on the device (Camera.Imagen); a picture is that file as
// JPEG, or a black frame when nothing is in front of it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Views;
using SkiaSharp;

namespace Android.Hardware
{
    public enum CameraFacing { Back = 0, Front = 1 }

    public class Camera : Java.Lang.Object
    {
        static Camera abierta;
        static string imagen;
        Parameters parametros = new Parameters();
        bool enVistaPrevia;

        /// <summary>The image file in front of the camera, chosen on the device.</summary>
        public static string Imagen { get => imagen; set { imagen = value; Anfitrion.Avisa(); } }

        /// <summary>What the device shows of the camera: released, open or previewing, and the sizes set.</summary>
        public static string Estado
        {
            get
            {
                var c = abierta;
                if (c == null) return "liberada";
                return (c.enVistaPrevia ? "en vista previa " : "abierta ") + c.parametros.PreviewSize + ", foto " + c.parametros.PictureSize;
            }
        }

        public static int NumberOfCameras => 1;

        /// <summary>
        /// The id is ignored and the facing is always Back; Android throws RuntimeException for an
        /// id it has no camera for.
        /// </summary>
        public static void GetCameraInfo(int id, CameraInfo info) => info.Facing = CameraFacing.Back;

        public static Camera Open(int id)
        {
            lock (typeof(Camera))
            {
                if (id != 0 || abierta != null) throw new Java.Lang.RuntimeException("Fail to connect to camera service");
                abierta = new Camera();
            }
            Anfitrion.Avisa();
            return abierta;
        }

        public Parameters GetParameters() => parametros.Copia();
        /// <summary>
        /// Any values are copied in unchecked, while Android throws RuntimeException when a
        /// parameter, such as a preview size, is not supported.
        /// </summary>
        public void SetParameters(Parameters p) { Comprueba(); parametros = p.Copia(); }
        public void SetDisplayOrientation(int grados) => Comprueba();
        public void SetPreviewDisplay(ISurfaceHolder holder) => Comprueba();
        /// <summary>
        /// The callback is dropped, so no preview frames ever arrive, unlike Android, which hands
        /// frames to it while previewing.
        /// </summary>
        public void SetPreviewCallback(IPreviewCallback callback) => Comprueba();
        public void StartPreview() { Comprueba(); enVistaPrevia = true; Anfitrion.Avisa(); }
        public void StopPreview() { Comprueba(); enVistaPrevia = false; Anfitrion.Avisa(); }

        public void Release()
        {
            lock (typeof(Camera)) if (abierta == this) abierta = null;
            Anfitrion.Avisa();
        }

        void Comprueba()
        {
            if (abierta != this) throw new Java.Lang.RuntimeException("Camera is being used after Camera.release() was called");
        }

        /// <summary>Takes a picture while previewing; the preview stops and the JPEG reaches the
        /// callback on the UI thread.</summary>
        public void TakePicture(IShutterCallback obturador, IPictureCallback crudo, IPictureCallback jpeg)
        {
            Comprueba();
            if (!enVistaPrevia) throw new Java.Lang.RuntimeException("takePicture failed");
            enVistaPrevia = false;
            // The raw callback is never called here, and a chosen image file keeps its own size,
            // with PictureSize sizing only the frame made when no file is set; Android calls the
            // raw callback and gives a picture of PictureSize.
            var datos = Foto(parametros.PictureSize);
            Anfitrion.Ui(() =>
            {
                obturador?.OnShutter();
                jpeg?.OnPictureTaken(datos, this);
            });
        }

        static byte[] Foto(Size tam)
        {
            var fichero = Imagen;
            using (var bitmap = fichero != null && File.Exists(fichero) ? SKBitmap.Decode(fichero) : new SKBitmap(tam?.Width ?? 640, tam?.Height ?? 480))
            {
                if (bitmap == null) throw new Java.IO.IOException("No es una imagen: " + fichero);
                if (fichero == null) bitmap.Erase(SKColors.Black);
                using (var datos = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90))
                    return datos.ToArray();
            }
        }

        public class CameraInfo : Java.Lang.Object { public CameraFacing Facing { get; set; } }
        public class Area : Java.Lang.Object { }
        public interface IShutterCallback { void OnShutter(); }
        public interface IPictureCallback { void OnPictureTaken(byte[] data, Camera camera); }
        public interface IPreviewCallback { void OnPreviewFrame(byte[] data, Camera camera); }

        public class Size : Java.Lang.Object
        {
            public Size(Camera camera, int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
            public override string ToString() => Width + "x" + Height;
        }

        /// <summary>The settings of the camera; changes reach it only through SetParameters.</summary>
        public class Parameters : Java.Lang.Object
        {
            static Size T(int w, int h) => new Size(null, w, h);

            public IList<Size> SupportedPreviewSizes { get; private set; } = new List<Size> { T(1920, 1080), T(1440, 1080), T(1280, 720), T(960, 720), T(640, 480) };
            public IList<Size> SupportedPictureSizes { get; private set; } = new List<Size> { T(4000, 3000), T(3840, 2160), T(1920, 1080), T(1600, 1200), T(1280, 720) };
            public IList<string> SupportedFlashModes { get; private set; } = new List<string> { "off", "auto", "on", "torch" };
            public IList<string> SupportedFocusModes { get; private set; } = new List<string> { "auto", "continuous-picture", "infinity" };
            public string FlashMode { get; set; } = "off";
            public string FocusMode { get; set; } = "auto";
            public int MaxNumFocusAreas => 1;
            public IList<Area> FocusAreas { get; set; }
            public Size PreviewSize { get; private set; } = T(640, 480);
            public Size PictureSize { get; private set; } = T(1280, 720);

            public void SetPreviewSize(int w, int h) => PreviewSize = T(w, h);
            public void SetPictureSize(int w, int h) => PictureSize = T(w, h);

            internal Parameters Copia()
            {
                var p = (Parameters)MemberwiseClone();
                p.SupportedPreviewSizes = SupportedPreviewSizes.ToList();
                p.SupportedPictureSizes = SupportedPictureSizes.ToList();
                return p;
            }
        }
    }
}
