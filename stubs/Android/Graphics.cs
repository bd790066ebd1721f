// Stand-in for Mono.Android's Android.Graphics: bitmaps decoded, scaled and compressed with
// SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public enum Format { Rgb565 = 4, Jpeg = 256 }

    public class Point : Java.Lang.Object
    {
        public int X { get; set; }
        public int Y { get; set; }
    }

    public struct Color
    {
        public byte A, R, G, B;
        public static Color Argb(int a, int r, int g, int b) => new Color { A = (byte)a, R = (byte)r, G = (byte)g, B = (byte)b };
    }

    public class Matrix : Java.Lang.Object
    {
        internal float EscalaX = 1, EscalaY = 1;
        public bool PostScale(float sx, float sy) { EscalaX *= sx; EscalaY *= sy; return true; }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Skia;
        internal Bitmap(SKBitmap skia) { Skia = skia; }

        public enum CompressFormat { Jpeg = 0, Png = 1, Webp = 2 }

        public int Width => Skia.Width;
        public int Height => Skia.Height;
        public bool IsRecycled => Skia == null;

        public void Recycle() { Skia?.Dispose(); Skia = null; }

        public bool Compress(CompressFormat formato, int calidad, Stream salida)
        {
            var tipo = formato == CompressFormat.Png ? SKEncodedImageFormat.Png : formato == CompressFormat.Webp ? SKEncodedImageFormat.Webp : SKEncodedImageFormat.Jpeg;
            // The quality goes to SkiaSharp unchecked here, while Android throws
            // IllegalArgumentException for a quality outside 0 to 100.
            using (var datos = Skia.Encode(tipo, calidad))
            {
                if (datos == null) return false;
                datos.SaveTo(salida);
                return true;
            }
        }

        /// <summary>The part (x, y, w, h) of the source with the matrix's scale applied.</summary>
        public static Bitmap CreateBitmap(Bitmap origen, int x, int y, int w, int h, Matrix m, bool filtro)
        {
            // Android throws IllegalArgumentException when x + w or y + h runs past the source, or
            // when w or h is not positive; this stub checks none of that and keeps only the
            // matrix's scale.
            int ancho = (int)Math.Round(w * m.EscalaX), alto = (int)Math.Round(h * m.EscalaY);
            var destino = new SKBitmap(ancho, alto);
            using (var lienzo = new SKCanvas(destino))
            using (var imagen = SKImage.FromBitmap(origen.Skia))
                lienzo.DrawImage(imagen, new SKRect(x, y, x + w, y + h), new SKRect(0, 0, ancho, alto),
                    filtro ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default);
            return new Bitmap(destino);
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InDither { get; set; }
            public bool InPurgeable { get; set; }
            public bool InInputShareable { get; set; }
        }

        /// <summary>Null when the data is no image, as on Android.</summary>
        public static Bitmap DecodeByteArray(byte[] datos, int desde, int largo, Options opciones = null)
        {
            var skia = SKBitmap.Decode(new ReadOnlySpan<byte>(datos, desde, largo));
            return skia == null ? null : new Bitmap(skia);
        }

        public static Bitmap DecodeStream(Stream flujo)
        {
            using (var copia = new MemoryStream())
            {
                flujo.CopyTo(copia);
                var datos = copia.ToArray();
                return DecodeByteArray(datos, 0, datos.Length);
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }
}
