// Stand-in for Mono.Android's Android.Widget: the views, layouts and toasts that the app uses.
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : View
    {
        string texto = "";
        public TextView(Context context) : base(context)
        {
            TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, 14, context.Resources.DisplayMetrics);
        }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public string Text { get => texto; set { texto = value ?? ""; Anfitrion.Avisa(); } }
        /// <summary>The size of the text in pixels.</summary>
        public float TextSize { get; private set; }
        public Color TextColor { get; private set; }

        public void SetTextSize(ComplexUnitType unidad, float valor) => TextSize = TypedValue.ApplyDimension(unidad, valor, Context.Resources.DisplayMetrics);
        public void SetTextColor(Color color) => TextColor = color;
        /// <summary>
        /// The buffer type is ignored in this stub, while Android uses it to decide whether the
        /// stored text is plain, spannable or editable.
        /// </summary>
        public void SetText(Java.Lang.ICharSequence texto, BufferType tipo) => Text = texto?.ToString();
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public bool UnaLinea { get; private set; }
        public void SetSingleLine(bool valor) => UnaLinea = valor;
    }

    public class Button : TextView { public Button(Context context) : base(context) { } }
    public class CompoundButton : Button { public CompoundButton(Context context) : base(context) { } }
    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }
    public class RadioButton : CompoundButton { public RadioButton(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
    }

    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }

    /// <summary>Lays its children over each other in its whole area.</summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }

        internal override LayoutParams ParametrosPorDefecto() => new MarginLayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            for (int i = 0; i < ChildCount; i++)
            {
                var hija = GetChildAt(i);
                hija.Measure(SpecHija(MeasuredWidth, hija.LayoutParameters.Width), SpecHija(MeasuredHeight, hija.LayoutParameters.Height));
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Each child goes at the top-left corner at its measured size, while Android's
            // FrameLayout also applies padding, margins and layout gravity.
            for (int i = 0; i < ChildCount; i++)
                GetChildAt(i).Layout(0, 0, GetChildAt(i).MeasuredWidth, GetChildAt(i).MeasuredHeight);
        }
    }

    /// <summary>Lays its children one after another, down or across, each in the room left.</summary>
    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        internal override LayoutParams ParametrosPorDefecto()
            => new MarginLayoutParams(Orientation == Orientation.Vertical ? LayoutParams.MatchParent : LayoutParams.WrapContent, LayoutParams.WrapContent);

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            int usado = 0;
            bool vertical = Orientation == Orientation.Vertical;
            for (int i = 0; i < ChildCount; i++)
            {
                var hija = GetChildAt(i);
                hija.Measure(SpecHija(vertical ? MeasuredWidth : MeasuredWidth - usado, hija.LayoutParameters.Width),
                    SpecHija(vertical ? MeasuredHeight - usado : MeasuredHeight, hija.LayoutParameters.Height));
                usado += vertical ? hija.MeasuredHeight : hija.MeasuredWidth;
            }
        }

        /// <summary>
        /// Children are stacked with no padding, margins, gravity or layout weights, all of which
        /// Android's LinearLayout applies.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            int pos = 0;
            for (int i = 0; i < ChildCount; i++)
            {
                var hija = GetChildAt(i);
                if (Orientation == Orientation.Vertical) hija.Layout(0, pos, hija.MeasuredWidth, pos + hija.MeasuredHeight);
                else hija.Layout(pos, 0, pos + hija.MeasuredWidth, hija.MeasuredHeight);
                pos += Orientation == Orientation.Vertical ? hija.MeasuredHeight : hija.MeasuredWidth;
            }
        }
    }

    /// <summary>A toast: the device shows its text once.</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string texto;
        Toast(string texto) { this.texto = texto; }
        /// <summary>
        /// The context and length are ignored here, while Android uses the length to decide how
        /// long the toast stays up.
        /// </summary>
        public static Toast MakeText(Context contexto, string texto, ToastLength duracion) => new Toast(texto);
        public void Show() => Anfitrion.Registra("Toast: " + texto);
        public void Cancel() => Anfitrion.Registra("Toast retirado: " + texto);
    }
}
