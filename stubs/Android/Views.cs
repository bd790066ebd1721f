// Stand-in for Mono.Android's Android.Views: views with their measure and layout pass, the
// surface of a SurfaceView with its holder callbacks, and the inflater that builds a layout from
// the app's Resources/layout/*.xml by the ids of its Resource class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1 << 30, AtMost = 2 << 30 }
    public enum SurfaceType { Normal = 0, PushBuffers = 3 }

    public class View : Java.Lang.Object
    {
        bool enabled = true;
        float alpha = 1;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public event EventHandler Click;
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool Enabled { get => enabled; set { enabled = value; Anfitrion.Avisa(); } }
        public float Alpha { get => alpha; set { alpha = value; Anfitrion.Avisa(); } }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public Android.OS.IBinder WindowToken => Context as Activity is Activity a && Anfitrion.Actual == a ? new Token() : null;
        class Token : Java.Lang.Object, Android.OS.IBinder { }

        public void SetPadding(int izquierda, int arriba, int derecha, int abajo)
        {
            PaddingLeft = izquierda; PaddingTop = arriba; PaddingRight = derecha; PaddingBottom = abajo;
        }

        /// <summary>A tap: only an enabled view hands it to its Click handlers.</summary>
        public bool PerformClick()
        {
            // Android's performClick calls the click listener even on a disabled view, because its
            // enabled check sits in touch handling; this stub refuses a disabled view.
            if (!Enabled || Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public void RequestLayout() => Anfitrion.PideLayout();

        /// <summary>
        /// Fixed at 0 here; Android takes the larger of the view's minimum size and its
        /// background's minimum size.
        /// </summary>
        protected int SuggestedMinimumWidth => 0;
        protected int SuggestedMinimumHeight => 0;

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(ResolveSize(SuggestedMinimumWidth, widthMeasureSpec), ResolveSize(SuggestedMinimumHeight, heightMeasureSpec));

        protected void SetMeasuredDimension(int ancho, int alto) { MeasuredWidth = ancho; MeasuredHeight = alto; }

        public static int ResolveSize(int size, int measureSpec)
        {
            int tam = MeasureSpec.GetSize(measureSpec);
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.Exactly: return tam;
                case MeasureSpecMode.AtMost: return Math.Min(size, tam);
                default: return size;
            }
        }

        public void Layout(int l, int t, int r, int b)
        {
            bool cambiado = l != Left || t != Top || r != Right || b != Bottom;
            Left = l; Top = t; Right = r; Bottom = b;
            OnLayout(cambiado, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
            public static MeasureSpecMode GetMode(int spec) => (MeasureSpecMode)(spec & unchecked((int)0xc0000000));
            public static int GetSize(int spec) => spec & 0x3fffffff;
        }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> hijas = new List<View>();
        protected ViewGroup(Context context) : base(context) { }

        public int ChildCount => hijas.Count;
        public View GetChildAt(int i) => hijas[i];

        public void AddView(View hija)
        {
            // No parent check is made here; Android throws IllegalStateException when the child
            // already has a parent.
            hija.Parent = this;
            hija.LayoutParameters = hija.LayoutParameters ?? ParametrosPorDefecto();
            hijas.Add(hija);
            RequestLayout();
        }

        /// <summary>
        /// The removed children keep their Parent here, while Android sets it to null.
        /// </summary>
        public void RemoveAllViews() { hijas.Clear(); RequestLayout(); }

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

        /// <summary>The size a child added without layout parameters gets.</summary>
        internal virtual LayoutParams ParametrosPorDefecto() => new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        /// <summary>The spec a child gets for one dimension: its own size, the parent's, or at most the parent's.</summary>
        internal static int SpecHija(int tamPadre, int tamHija)
            => tamHija >= 0 ? MeasureSpec.MakeMeasureSpec(tamHija, MeasureSpecMode.Exactly)
             : MeasureSpec.MakeMeasureSpec(Math.Max(0, tamPadre), tamHija == LayoutParams.MatchParent ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
        void SetType(SurfaceType type);
    }

    /// <summary>A view with its own drawing surface: it is created when the view is laid out in
    /// a visible window, changed when its size changes and destroyed when the window hides.</summary>
    public class SurfaceView : View
    {
        readonly Soporte soporte = new Soporte();
        public SurfaceView(Context context) : base(context) { }
        public ISurfaceHolder Holder => soporte;

        class Soporte : Java.Lang.Object, ISurfaceHolder
        {
            public readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();
            public bool Valida { get; set; }
            public int Ancho, Alto;
            public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
            public void SetType(SurfaceType type) { }
        }

        internal void Actualiza(bool visible)
        {
            if (visible && Width > 0 && Height > 0)
            {
                if (!soporte.Valida)
                {
                    soporte.Valida = true;
                    soporte.Ancho = soporte.Alto = 0;
                    foreach (var c in soporte.Callbacks.ToArray()) c.SurfaceCreated(soporte);
                }
                if (soporte.Ancho != Width || soporte.Alto != Height)
                {
                    soporte.Ancho = Width; soporte.Alto = Height;
                    foreach (var c in soporte.Callbacks.ToArray()) c.SurfaceChanged(soporte, Format.Rgb565, Width, Height);
                }
            }
            else if (!visible && soporte.Valida)
            {
                soporte.Valida = false;
                foreach (var c in soporte.Callbacks.ToArray()) c.SurfaceDestroyed(soporte);
            }
        }
    }

    public interface IWindowManager { Display DefaultDisplay { get; } }

    class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public void GetSize(Point tam) { tam.X = Anfitrion.AnchoPantalla; tam.Y = Anfitrion.AltoPantalla; }

        public void GetMetrics(Android.Util.DisplayMetrics dm)
        {
            var propias = Anfitrion.Aplicacion.Resources.DisplayMetrics;
            dm.DensityDpi = propias.DensityDpi; dm.Density = propias.Density; dm.ScaledDensity = propias.ScaledDensity;
            dm.WidthPixels = propias.WidthPixels; dm.HeightPixels = propias.HeightPixels;
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context contexto;
        LayoutInflater(Context c) { contexto = c; }

        public static LayoutInflater From(Context contexto) => new LayoutInflater(contexto);

        /// <summary>Builds the views of Resources/layout/NAME.xml, NAME being the layout's field in Resource.Layout.</summary>
        public View Inflate(int recurso, ViewGroup raiz, bool adjuntar)
        {
            var nombre = Anfitrion.NombreRecurso("Layout", recurso) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + recurso.ToString("x"));
            var vista = Crea(XDocument.Load(Anfitrion.Fichero("Resources", "layout", nombre + ".xml")).Root);
            // This returns the inflated view even when it is attached, while Android returns the
            // root in that case.
            if (adjuntar) raiz.AddView(vista);
            return vista;
        }

        View Crea(XElement e)
        {
            // Only short names of types in Android.Widget or Android.Views are found here; Android
            // also inflates a custom view named by its full class name.
            var tipo = typeof(View).Assembly.GetType("Android.Widget." + e.Name.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + e.Name.LocalName)
                ?? throw new InvalidOperationException("Vista desconocida: " + e.Name.LocalName);
            var vista = (View)Activator.CreateInstance(tipo, contexto);
            var id = (string)e.Attribute(android + "id");
            if (id != null) vista.Id = Anfitrion.IdRecurso("Id", id.Substring(id.IndexOf('/') + 1));
            vista.LayoutParameters = new ViewGroup.MarginLayoutParams(Medida((string)e.Attribute(android + "layout_width")), Medida((string)e.Attribute(android + "layout_height")));
            var texto = (string)e.Attribute(android + "text");
            if (vista is Android.Widget.TextView tv && texto != null)
                tv.Text = texto.StartsWith("@string/") ? Android.Content.Res.Resources.Cadena(texto.Substring(8)) : texto;
            if (vista is Android.Widget.LinearLayout ll)
                ll.Orientation = (string)e.Attribute(android + "orientation") == "horizontal" ? Android.Widget.Orientation.Horizontal : Android.Widget.Orientation.Vertical;
            foreach (var hija in e.Elements())
                ((ViewGroup)vista).AddView(Crea(hija));
            return vista;
        }

        int Medida(string valor)
        {
            if (valor == null || valor == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            if (valor == "match_parent" || valor == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            var numero = float.Parse(valor.TrimEnd('d', 'p', 'x', 's'), CultureInfo.InvariantCulture);
            // Sp is scaled by Density here, where Android uses ScaledDensity; because TrimEnd
            // strips only d, p, x and s, values such as 10dip or 5mm throw FormatException, though
            // Android accepts them.
            return valor.EndsWith("px") ? (int)numero : (int)Math.Round(numero * contexto.Resources.DisplayMetrics.Density);
        }
    }
}
