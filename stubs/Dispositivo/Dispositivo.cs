// The host's part of starting the app on the Android stand-in (stubs/Android): it finds the
// activity marked MainLauncher = true, starts it, prints each screen, dialog and toast, and takes
// typed commands (see the README).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Views;
using Android.Widget;

public static class Dispositivo
{
    /// <summary>Starts the app found beside this program, keeping its data in carpetaDatos.</summary>
    public static void Arranca(string carpetaDatos)
    {
        var app = Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
            .Select(f => { try { return Assembly.LoadFrom(f); } catch { return null; } })
            .First(a => a != null && a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android")
                && a.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>() != null);
        Anfitrion.Inicia(app, carpetaDatos);
        Anfitrion.Arranca();
        Espera();
    }

    /// <summary>Runs one typed command; false for quit.</summary>
    public static bool Orden(string linea)
    {
        var partes = linea.Trim().Split(' ', 2);
        var arg = partes.Length > 1 ? partes[1].Trim() : "";
        switch (partes[0])
        {
            case "toca":
                Anfitrion.Ui(() =>
                {
                    var actividad = Anfitrion.Actual;
                    var vista = actividad == null ? null : Anfitrion.Vistas(actividad.Window.DecorView)
                        .FirstOrDefault(v => Nombre(v) == arg || (v is TextView t && t.Text == arg));
                    if (vista == null) Console.WriteLine("No hay ninguna vista " + arg);
                    else vista.PerformClick();
                });
                break;
            case "pulsa":
                Anfitrion.Ui(() =>
                {
                    if (!(Anfitrion.Dialogos.LastOrDefault() is AlertDialog d && d.Pulsa(arg)))
                        Console.WriteLine("No hay ningún botón " + arg);
                });
                break;
            case "escribe":
                Anfitrion.Ui(() =>
                {
                    var campo = Anfitrion.Dialogos.OfType<AlertDialog>().Where(d => d.Vista != null).SelectMany(d => Anfitrion.Vistas(d.Vista))
                        .Concat(Anfitrion.Actual == null ? new View[0] : Anfitrion.Vistas(Anfitrion.Actual.Window.DecorView)).OfType<EditText>().LastOrDefault();
                    if (campo == null) Console.WriteLine("No hay dónde escribir");
                    else { campo.Text = arg; if (Anfitrion.Actual != null) Anfitrion.Actual.CurrentFocus = campo; }
                });
                break;
            case "camara":
                Android.Hardware.Camera.Imagen = Path.GetFullPath(arg);
                break;
            case "atras":
                Anfitrion.Atras();
                break;
            case "salir":
                Anfitrion.Apaga();
                return false;
            default:
                Console.WriteLine("Órdenes: toca <id o texto>, pulsa <botón>, escribe <texto>, camara <imagen>, atras, salir");
                break;
        }
        Espera();
        return !Anfitrion.Cerrada;
    }

    /// <summary>Waits until the UI thread has been idle for a moment.</summary>
    public static void Espera(int ms = 400)
    {
        for (int quieto = 0; quieto < ms; quieto += 20)
        {
            if (!Anfitrion.Libre) quieto = 0;
            Thread.Sleep(20);
        }
    }

    static string Nombre(View v) => v.Id == 0 ? null : Anfitrion.NombreRecurso("Id", v.Id);

    /// <summary>What the device shows now: the activity's views, the open dialogs, the camera, and
    /// the toasts and intents since the last look.</summary>
    public static string Pantalla()
    {
        var texto = new StringBuilder();
        var actividad = Anfitrion.Actual;
        if (actividad == null) return "La aplicación está cerrada\n" + string.Join("", Anfitrion.TomaAvisos().Select(a => a + "\n"));
        texto.AppendLine("== " + actividad.GetType().Name + " ==");
        foreach (var v in Anfitrion.Vistas(actividad.Window.DecorView).Skip(1))
        {
            var nombre = Nombre(v);
            var t = (v as TextView)?.Text;
            if (nombre == null && string.IsNullOrEmpty(t)) continue;
            texto.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} {1}{2} enabled={3} alpha={4}", v.GetType().Name, nombre,
                string.IsNullOrEmpty(t) ? "" : " \"" + t + "\"", v.Enabled, v.Alpha));
        }
        if (Anfitrion.Vistas(actividad.Window.DecorView).OfType<SurfaceView>().Any() || actividad is ZXing.Mobile.ZxingActivity)
            texto.AppendLine("  Cámara: " + Android.Hardware.Camera.Estado + (Android.Hardware.Camera.Imagen == null ? "" : ", ve " + Android.Hardware.Camera.Imagen));
        foreach (var d in Anfitrion.Dialogos)
        {
            texto.AppendLine("  [Diálogo] " + d.Titulo + (d.Mensaje == null ? "" : ": " + d.Mensaje));
            if (d is AlertDialog a)
            {
                if (a.Vista != null)
                    foreach (var t in Anfitrion.Vistas(a.Vista).OfType<TextView>())
                        texto.AppendLine("    " + (t is EditText ? "[" + t.Text + "]" : t.Text));
                if (a.Botones.Length > 0) texto.AppendLine("    botones: " + string.Join(" | ", a.Botones));
            }
        }
        foreach (var aviso in Anfitrion.TomaAvisos()) texto.AppendLine("  " + aviso);
        return texto.ToString();
    }

    public static void Main(string[] args)
    {
        Arranca(Environment.GetEnvironmentVariable("DISPOSITIVO_DATOS") ?? Path.Combine(AppContext.BaseDirectory, "datos"));
        string ultima = null;
        var cambio = new AutoResetEvent(false);
        Anfitrion.Cambio += () => cambio.Set();
        new Thread(() =>
        {
            while (true)
            {
                cambio.WaitOne();
                Espera(300);
                lock (typeof(Dispositivo))
                {
                    var pantalla = Pantalla();
                    if (pantalla != ultima) Console.Write(pantalla);
                    ultima = pantalla;
                }
            }
        }) { IsBackground = true }.Start();
        lock (typeof(Dispositivo)) { ultima = Pantalla(); Console.Write(ultima); }
        string linea;
        while (!Anfitrion.Cerrada && (linea = Console.ReadLine()) != null)
            if (!Orden(linea)) break;
        Espera();
        lock (typeof(Dispositivo))
        {
            var pantalla = Pantalla();
            if (pantalla != ultima) Console.Write(pantalla);
        }
    }
}
