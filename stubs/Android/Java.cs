// Stand-in for Mono.Android's Java.* types that the app uses.
using System;

namespace Java.Lang
{
    /// <summary>Base of the bound Java types. The stand-in has no Java peer behind a wrapper, so
    /// Dispose frees nothing and the object stays usable, as the Java object lives on in Xamarin.</summary>
    public class Object : IDisposable
    {
        public void Dispose() { GC.SuppressFinalize(this); }
    }

    public interface ICharSequence { }

    public class Throwable : Exception
    {
        public Throwable(string mensaje = null) : base(mensaje) { }
    }

    public class RuntimeException : Throwable { public RuntimeException(string mensaje = null) : base(mensaje) { } }
    public class SecurityException : RuntimeException { public SecurityException(string mensaje) : base(mensaje) { } }

    public class Runtime : Object
    {
        static readonly Runtime runtime = new Runtime();
        public static Runtime GetRuntime() => runtime;
        public void Gc() => System.GC.Collect();
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Throwable { public IOException(string mensaje = null) : base(mensaje) { } }

    public class File : Java.Lang.Object
    {
        /// <summary>
        /// GetFullPath resolves the path against the current directory when the object is built and
        /// collapses . and .. segments; Java's getAbsolutePath keeps those segments.
        /// </summary>
        public File(string ruta) { AbsolutePath = System.IO.Path.GetFullPath(ruta); }
        public string AbsolutePath { get; }
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>An exception thrown on the UI thread: the handlers may take it, else the app stops.</summary>
        internal static void Lanza(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            if (!args.Handled)
            {
                Android.App.Anfitrion.Registra("La aplicación se ha detenido: " + e);
                Android.App.Anfitrion.Apaga();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }
}

namespace Android.Media.Session
{
    /// <summary>Named by a using static in the app; the app uses none of its members.</summary>
    public sealed class MediaSession : Java.Lang.Object { }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
    public interface IBinder { }

    public static class Build
    {
        public static string Manufacturer => "Anfitrion";
        public static string Model => "Dispositivo de pruebas";
        public static class VERSION
        {
            public static string Release => "13";
        }
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;
        /// <summary>Killing the app's own process ends it on the stand-in device.</summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid()) Android.App.Anfitrion.Apaga();
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
    public enum DisplayMetricsDensity { Low = 120, Medium = 160, High = 240, Xhigh = 320, Xxhigh = 480, Xxxhigh = 640 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetricsDensity DensityDpi { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unidad, float valor, DisplayMetrics dm)
        {
            switch (unidad)
            {
                case ComplexUnitType.Dip: return valor * dm.Density;
                case ComplexUnitType.Sp: return valor * dm.ScaledDensity;
                // Pt, In and Mm are multiplied by DensityDpi here; Android multiplies by the
                // display's xdpi for these units.
                case ComplexUnitType.Pt: return valor * (float)dm.DensityDpi / 72f;
                case ComplexUnitType.In: return valor * (float)dm.DensityDpi;
                case ComplexUnitType.Mm: return valor * (float)dm.DensityDpi / 25.4f;
                default: return valor;
            }
        }
    }

    /// <summary>The device's log, written to standard error as logcat shows it.</summary>
    public static class Log
    {
        public static int Info(string tag, string mensaje) => Escribe("I", tag, mensaje);
        public static int Error(string tag, string mensaje) => Escribe("E", tag, mensaje);
        public static int Error(string tag, string mensaje, Java.Lang.Throwable e) => Escribe("E", tag, mensaje + "\n" + e);
        static int Escribe(string nivel, string tag, string mensaje)
        {
            Console.Error.WriteLine(nivel + "/" + tag + ": " + mensaje);
            return mensaje.Length;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string texto;
        Uri(string texto) { this.texto = texto; }
        public static Uri Parse(string texto) => new Uri(texto);
        public override string ToString() => texto;
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public static class Html
    {
        class Texto : Java.Lang.Object, ISpanned
        {
            public string Valor;
            public override string ToString() => Valor;
        }

        /// <summary>The text of the HTML: line breaks for br and p, tags dropped, entities decoded.</summary>
        public static ISpanned FromHtml(string html)
        {
            // Android also collapses runs of whitespace, source line breaks included, into single
            // spaces and keeps styling as spans; this stub keeps the text's own whitespace and
            // returns plain text.
            var texto = System.Text.RegularExpressions.Regex.Replace(html ?? "", @"<\s*(br|/p)\s*/?>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            texto = System.Text.RegularExpressions.Regex.Replace(texto, "<[^>]*>", "");
            return new Texto { Valor = System.Net.WebUtility.HtmlDecode(texto) };
        }
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>Android 10 and later refuse the device id to apps.</summary>
        public string DeviceId => throw new Java.Lang.SecurityException("getDeviceId: The user does not meet the requirements to access device identifiers.");
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
        }

        /// <summary>
        /// GetString gives the same fixed value for android_id on every run and null for any other
        /// name, where Android returns the settings stored on the device.
        /// </summary>
        public static class System
        {
            /// <summary>The stand-in device's settings: its ANDROID_ID.</summary>
            public static string GetString(Android.Content.ContentResolver resolver, string nombre)
                => nombre == Secure.AndroidId ? "5d1e0c3b9a7f2468" : null;
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    /// <summary>The soft keyboard of the stand-in device: shown or hidden.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public static bool Visible { get; private set; }

        /// <summary>
        /// Both flag arguments are ignored and each call flips the keyboard; on Android the flags
        /// decide how it is shown or hidden.
        /// </summary>
        public void ToggleSoftInput(ShowFlags mostrar, HideSoftInputFlags ocultar)
        {
            Visible = !Visible;
            Android.App.Anfitrion.Avisa();
        }

        public bool HideSoftInputFromWindow(Android.OS.IBinder ventana, HideSoftInputFlags flags)
        {
            bool estaba = Visible && ventana != null;
            if (estaba) { Visible = false; Android.App.Anfitrion.Avisa(); }
            return estaba;
        }
    }
}
