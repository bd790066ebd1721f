// Stand-in for ZXing.Net.Mobile (not served): the scanner screen reads the stand-in camera's
// picture (Android.Hardware.Camera.Imagen) with the real ZXing.Net package until a code is found
// (Scan) or, for ScanContinuously, until back is pressed.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>
        /// Of these options, the scanner screen in this stub uses only DelayBetweenContinuousScans.
        /// </summary>
        public bool? AutoRotate { get; set; }
        public int DelayBetweenContinuousScans { get; set; } = 1000;
    }

    public class MobileBarcodeScanner
    {
        static Context Contexto;
        internal readonly AutoResetEvent Enfoca = new AutoResetEvent(false);
        internal MobileBarcodeScanningOptions Opciones;
        internal Action<Result> Resultado;
        internal bool Continuo;

        public static void Initialize(Application aplicacion) { Contexto = aplicacion; }

        /// <summary>Focusing again makes the open scanner read the picture now.</summary>
        public void AutoFocus() => Enfoca.Set();

        /// <summary>The first code read, or null when back closes the scanner.</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions opciones)
        {
            var tarea = new TaskCompletionSource<Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            Abre(opciones, false, r => tarea.TrySetResult(r));
            return tarea.Task;
        }

        /// <summary>Hands each code read to the handler, off the UI thread, until back closes the scanner.</summary>
        public void ScanContinuously(MobileBarcodeScanningOptions opciones, Action<Result> manejador) => Abre(opciones, true, manejador);

        void Abre(MobileBarcodeScanningOptions opciones, bool continuo, Action<Result> resultado)
        {
            if (Contexto == null) throw new InvalidOperationException("Call MobileBarcodeScanner.Initialize first");
            Opciones = opciones ?? new MobileBarcodeScanningOptions();
            Continuo = continuo;
            Resultado = resultado;
            ZxingActivity.Pendiente = this;
            Contexto.StartActivity(new Intent(Contexto, typeof(ZxingActivity)));
        }

        /// <summary>
        /// Instead of camera preview frames, the stub decodes the whole picture file on each pass,
        /// with TryHarder set and the reader's default formats.
        /// </summary>
        public static Result Lee(string fichero)
        {
            if (fichero == null || !File.Exists(fichero)) return null;
            using (var imagen = SKBitmap.Decode(fichero))
            {
                if (imagen == null) return null;
                using (var bgra = imagen.Copy(SKColorType.Bgra8888))
                {
                    var fuente = new RGBLuminanceSource(bgra.Bytes, bgra.Width, bgra.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                    return new BarcodeReaderGeneric { Options = { TryHarder = true } }.Decode(fuente);
                }
            }
        }
    }

    /// <summary>The scanner's screen: while it is in front it reads the camera's picture.</summary>
    public class ZxingActivity : Activity
    {
        internal static MobileBarcodeScanner Pendiente;
        MobileBarcodeScanner escaner;
        CancellationTokenSource lectura;
        bool entregado;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            escaner = Pendiente;
            Pendiente = null;
        }

        protected override void OnResume()
        {
            var fin = lectura = new CancellationTokenSource();
            new Thread(() => Escanea(fin.Token)) { IsBackground = true }.Start();
        }

        void Escanea(CancellationToken fin)
        {
            int pausa = escaner.Continuo ? Math.Max(escaner.Opciones.DelayBetweenContinuousScans, 50) : 150;
            while (!fin.IsCancellationRequested)
            {
                Result leido = null;
                try { leido = MobileBarcodeScanner.Lee(Android.Hardware.Camera.Imagen); }
                catch (IOException) { }
                if (leido != null && !fin.IsCancellationRequested)
                {
                    if (escaner.Continuo)
                        escaner.Resultado(leido);
                    else
                    {
                        entregado = true;
                        escaner.Resultado(leido);
                        Finish();
                        return;
                    }
                }
                WaitHandle.WaitAny(new[] { fin.WaitHandle, escaner.Enfoca }, pausa);
            }
        }

        protected override void OnPause() => lectura?.Cancel();

        protected override void OnDestroy()
        {
            if (!escaner.Continuo && !entregado) escaner.Resultado(null);
        }
    }
}
