// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.Content.Res and
// Android.Preferences: contexts, intents, the package manager reading the app's manifest, the
// app's resources and assets, and SharedPreferences kept in a file of the device's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string TelephonyService = "phone";
        public const string InputMethodService = "input_method";

        public virtual Context ApplicationContext => Anfitrion.Aplicacion;
        public string PackageName => PackageManager.Manifiesto.Attribute("package").Value;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Resources Resources { get; } = new Resources();
        public AssetManager Assets { get; } = new AssetManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Java.Lang.Object GetSystemService(string nombre)
        {
            switch (nombre)
            {
                case TelephonyService: return new Android.Telephony.TelephonyManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                // Any name but these two gives null here, while Android returns its system
                // services for many other names.
                default: return null;
            }
        }

        public Java.IO.File GetExternalFilesDir(string tipo)
        {
            var carpeta = Path.Combine(Anfitrion.CarpetaDatos, "sdcard", "Android", "data", PackageName, "files", tipo ?? "");
            Directory.CreateDirectory(carpeta);
            return new Java.IO.File(carpeta);
        }

        /// <summary>An intent for one of the app's activities starts it; any other is shown as what
        /// the device would open.</summary>
        public virtual void StartActivity(Intent intent)
        {
            // An intent that names no activity of the app is only recorded among the notices as
            // "Abre: " plus the intent. Android would start another app for it, or throw
            // ActivityNotFoundException when none matches.
            if (intent.Tipo != null)
                Anfitrion.Ui(() => Anfitrion.Lanza(intent));
            else
                Anfitrion.Registra("Abre: " + intent);
        }
    }

    public class ContentResolver : Java.Lang.Object { }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int cual) { Which = cual; }
        public int Which { get; }
    }

    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ResetTaskIfNeeded = 0x200000 }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string paquete, string clase) { PackageName = paquete; ClassName = clase; }
        public string PackageName { get; }
        public string ClassName { get; }
        public override string ToString() => PackageName + "/" + ClassName;
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        readonly List<string> categorias = new List<string>();
        string tipoMime;
        ComponentName componente;
        ActivityFlags flags;

        public Intent(Context contexto, Type tipo) { Tipo = tipo; }
        public Intent(string accion) { Action = accion; }
        public Intent(string accion, Android.Net.Uri datos) { Action = accion; Data = datos; }

        /// <summary>The app's activity class that this intent starts, if any.</summary>
        internal Type Tipo { get; }
        public string Action { get; }
        public Android.Net.Uri Data { get; }

        public Intent PutExtra(string nombre, int valor) { extras[nombre] = valor; return this; }
        public Intent PutExtra(string nombre, string valor) { extras[nombre] = valor; return this; }
        public Intent PutExtra(string nombre, string[] valor) { extras[nombre] = valor; return this; }
        public Intent PutExtra(string nombre, Intent valor) { extras[nombre] = valor; return this; }
        public int GetIntExtra(string nombre, int defecto) => extras.TryGetValue(nombre, out var v) && v is int i ? i : defecto;
        public Intent SetType(string tipo) { tipoMime = tipo; return this; }
        public Intent AddCategory(string categoria) { categorias.Add(categoria); return this; }
        public Intent SetFlags(ActivityFlags valor) { flags = valor; return this; }
        public Intent SetComponent(ComponentName valor) { componente = valor; return this; }

        public static Intent CreateChooser(Intent objetivo, string titulo)
            => new Intent(ActionChooser).PutExtra(ExtraIntent, objetivo).PutExtra(ExtraTitle, titulo);

        public override string ToString()
        {
            var partes = new List<string> { Action ?? Tipo?.FullName };
            if (Data != null) partes.Add(Data.ToString());
            if (tipoMime != null) partes.Add(tipoMime);
            if (componente != null) partes.Add(componente.ToString());
            partes.AddRange(categorias);
            foreach (var extra in extras)
                partes.Add(extra.Key.Split('.').Last() + "=" + (extra.Value is string[] lista ? string.Join(",", lista) : extra.Value is Intent i ? "[" + i + "]" : extra.Value));
            return string.Join(" ", partes);
        }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string clave, string valor);
        ISharedPreferencesEditor PutInt(string clave, int valor);
        ISharedPreferencesEditor PutBoolean(string clave, bool valor);
        ISharedPreferencesEditor Remove(string clave);
        bool Commit();
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        string GetString(string clave, string defecto);
        int GetInt(string clave, int defecto);
        bool GetBoolean(string clave, bool defecto);
    }

    /// <summary>Preferences kept as JSON in the device's data folder, so they outlive a start.</summary>
    class Preferencias : Java.Lang.Object, ISharedPreferences
    {
        readonly string fichero;
        public Preferencias(string fichero) { this.fichero = fichero; }

        internal Dictionary<string, JsonElement> Lee()
        {
            lock (typeof(Preferencias))
                return File.Exists(fichero) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(fichero)) : new Dictionary<string, JsonElement>();
        }

        internal void Escribe(Dictionary<string, JsonElement> valores)
        {
            lock (typeof(Preferencias))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fichero));
                File.WriteAllText(fichero, JsonSerializer.Serialize(valores));
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);
        public string GetString(string clave, string defecto) => Lee().TryGetValue(clave, out var v) ? v.GetString() : defecto;
        public int GetInt(string clave, int defecto) => Lee().TryGetValue(clave, out var v) ? v.GetInt32() : defecto;
        public bool GetBoolean(string clave, bool defecto) => Lee().TryGetValue(clave, out var v) ? v.GetBoolean() : defecto;

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly Preferencias preferencias;
            readonly List<Action<Dictionary<string, JsonElement>>> cambios = new List<Action<Dictionary<string, JsonElement>>>();
            public Editor(Preferencias p) { preferencias = p; }

            ISharedPreferencesEditor Pon(string clave, object valor)
            {
                cambios.Add(d => d[clave] = JsonSerializer.SerializeToElement(valor));
                return this;
            }

            public ISharedPreferencesEditor PutString(string clave, string valor) => Pon(clave, valor);
            public ISharedPreferencesEditor PutInt(string clave, int valor) => Pon(clave, valor);
            public ISharedPreferencesEditor PutBoolean(string clave, bool valor) => Pon(clave, valor);
            public ISharedPreferencesEditor Remove(string clave) { cambios.Add(d => d.Remove(clave)); return this; }

            public bool Commit()
            {
                lock (typeof(Preferencias))
                {
                    var valores = preferencias.Lee();
                    cambios.ForEach(c => c(valores));
                    preferencias.Escribe(valores);
                }
                // Commit always reports true here, and a failed file write throws instead, while
                // Android's Commit returns false when the write to storage fails.
                return true;
            }
        }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static Android.Content.ISharedPreferences GetDefaultSharedPreferences(Android.Content.Context contexto)
            => new Android.Content.Preferencias(Path.Combine(Anfitrion.CarpetaDatos, "shared_prefs", contexto.PackageName + "_preferences.json"));
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }

    [Flags]
    public enum PackageInfoFlags { MetaData = 0x80 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object { public string PackageName { get; set; } }

    public class ActivityInfo : Java.Lang.Object
    {
        public string Name { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
    }

    public class ResolveInfo : Java.Lang.Object { public ActivityInfo ActivityInfo { get; set; } }

    /// <summary>The package manager of the stand-in device, where only the app is installed.</summary>
    public class PackageManager : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal static XElement Manifiesto => XDocument.Load(Anfitrion.Fichero("Properties", "AndroidManifest.xml")).Root;

        public PackageInfo GetPackageInfo(string paquete, PackageInfoFlags flags)
        {
            var manifiesto = Manifiesto;
            if (manifiesto.Attribute("package").Value != paquete) throw new NameNotFoundException(paquete);
            return new PackageInfo { PackageName = paquete, VersionName = manifiesto.Attribute(android + "versionName")?.Value };
        }

        /// <summary>No installed app but this one, which takes no shared content.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();

        public class NameNotFoundException : Exception { public NameNotFoundException(string nombre) : base(nombre) { } }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 1 here, while Android takes it from the user's font size setting.
        /// </summary>
        public float FontScale { get; } = 1;
    }

    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; } = new Configuration();

        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics
        {
            DensityDpi = (Android.Util.DisplayMetricsDensity)Anfitrion.Dpi,
            Density = Anfitrion.Dpi / 160f,
            ScaledDensity = Anfitrion.Dpi / 160f * Configuration.FontScale,
            WidthPixels = Anfitrion.AnchoPantalla,
            HeightPixels = Anfitrion.AltoPantalla
        };

        /// <summary>The string of that id in the app's Resources/values/strings.xml.</summary>
        public string GetString(int id)
        {
            var nombre = Anfitrion.NombreRecurso("String", id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            return Cadena(nombre);
        }

        internal static string Cadena(string nombre)
            => XDocument.Load(Anfitrion.Fichero("Resources", "values", "strings.xml")).Root.Elements("string")
                .First(e => e.Attribute("name").Value == nombre).Value;

        public class NotFoundException : Exception { public NotFoundException(string m) : base(m) { } }
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fichero)
        {
            var ruta = Anfitrion.Fichero("Assets", fichero);
            if (!File.Exists(ruta)) throw new Java.IO.IOException(fichero);
            return File.OpenRead(ruta);
        }
    }
}
