// Stand-in for the Android host (not the real Mono.Android): the part of the system that runs
// the app's process on this machine. It keeps the UI thread with its SynchronizationContext, the
// activity stack with its lifecycle, the open dialogs, the toasts and intents shown, and the
// measure and layout pass. stubs/Dispositivo drives it with typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public static class Anfitrion
    {
        // The stand-in device's screen: 1080 x 1920 pixels at 480 dpi.
        public const int AnchoPantalla = 1080, AltoPantalla = 1920, Dpi = 480;

        public static Assembly App { get; private set; }
        public static string CarpetaApp { get; private set; }
        public static string CarpetaDatos { get; private set; }
        public static bool Cerrada { get; private set; } = true;
        public static Application Aplicacion { get; private set; }

        internal static readonly object Cerrojo = new object();
        static readonly List<Activity> pila = new List<Activity>();
        static readonly List<Dialog> dialogos = new List<Dialog>();
        static readonly List<string> avisos = new List<string>();
        static BlockingCollection<Action> cola;
        static Thread hiloUi;
        static bool layoutPedido;
        static int trabajando;

        /// <summary>Raised (on any thread) whenever something visible changes.</summary>
        public static event Action Cambio;

        public static Activity Actual { get { lock (Cerrojo) return pila.LastOrDefault(); } }
        public static Dialog[] Dialogos { get { lock (Cerrojo) return dialogos.ToArray(); } }
        public static bool EnHiloUi => Thread.CurrentThread == hiloUi;

        /// <summary>Starts the app's process: its files are beside its assembly, its data in carpetaDatos.</summary>
        public static void Inicia(Assembly app, string carpetaDatos)
        {
            Apaga();
            App = app;
            CarpetaApp = Path.GetDirectoryName(app.Location);
            CarpetaDatos = carpetaDatos;
            Directory.CreateDirectory(carpetaDatos);
            var miCola = cola = new BlockingCollection<Action>();
            hiloUi = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new ContextoUi());
                foreach (var accion in miCola.GetConsumingEnumerable())
                {
                    try { accion(); }
                    catch (Exception e) { Android.Runtime.AndroidEnvironment.Lanza(e); }
                    finally { Interlocked.Decrement(ref trabajando); }
                }
            }) { IsBackground = true, Name = "main" };
            hiloUi.Start();
            Cerrada = false;
            Ui(() => Aplicacion = new Application());
        }

        /// <summary>Ends the process as Android does when it kills it: no more callbacks.</summary>
        public static void Apaga()
        {
            lock (Cerrojo) { pila.Clear(); dialogos.Clear(); }
            Cerrada = true;
            cola?.CompleteAdding();
            Avisa();
        }

        public static void Ui(Action accion)
        {
            Interlocked.Increment(ref trabajando);
            try { cola.Add(accion); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref trabajando); }
        }

        /// <summary>True while the UI thread has nothing left to do.</summary>
        public static bool Libre => Volatile.Read(ref trabajando) == 0;

        class ContextoUi : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Ui(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (EnHiloUi) { d(state); return; }
                using (var hecho = new ManualResetEventSlim())
                {
                    Ui(() => { try { d(state); } finally { hecho.Set(); } });
                    hecho.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        internal static void Avisa() => Cambio?.Invoke();

        internal static void Registra(string aviso)
        {
            lock (Cerrojo) avisos.Add(aviso);
            Avisa();
        }

        /// <summary>Toasts, intents opened and crashes since the last call.</summary>
        public static string[] TomaAvisos()
        {
            lock (Cerrojo) { var r = avisos.ToArray(); avisos.Clear(); return r; }
        }

        internal static void Muestra(Dialog d) { lock (Cerrojo) { dialogos.Remove(d); dialogos.Add(d); } Avisa(); }
        internal static void Cierra(Dialog d) { lock (Cerrojo) dialogos.Remove(d); Avisa(); }

        #region Activities
        /// <summary>Starts the launcher activity of the app: the one marked MainLauncher = true.</summary>
        public static void Arranca()
        {
            var tipo = App.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Ui(() => Lanza(new Intent(Aplicacion, tipo)));
        }

        internal static void Lanza(Intent intent)
        {
            var previa = Actual;
            previa?.Pausa();
            var actividad = (Activity)Activator.CreateInstance(intent.Tipo);
            actividad.Intent = intent;
            lock (Cerrojo) pila.Add(actividad);
            actividad.Crea();
            actividad.Reanuda();
            previa?.Para();
            Avisa();
        }

        internal static void Termina(Activity actividad)
        {
            bool eraActual;
            lock (Cerrojo)
            {
                if (!pila.Contains(actividad)) return;
                eraActual = pila.Last() == actividad;
                pila.Remove(actividad);
                dialogos.RemoveAll(d => d.Contexto == actividad);
            }
            if (eraActual)
            {
                actividad.Pausa();
                // The activity brought back gets only OnResume here, while Android calls OnRestart
                // and OnStart on a stopped activity before its OnResume.
                Actual?.Reanuda();
                actividad.Para();
            }
            actividad.Destruye();
            if (Actual == null) Apaga();
            Avisa();
        }

        /// <summary>The back key: closes a cancelable dialog, else goes back in the activity.</summary>
        public static void Atras()
        {
            Ui(() =>
            {
                var dialogo = Dialogos.LastOrDefault();
                if (dialogo != null)
                {
                    if (dialogo.Cancelable) dialogo.Cancel();
                }
                else Actual?.OnBackPressed();
            });
        }
        #endregion

        #region Medida y disposición
        internal static void PideLayout()
        {
            lock (Cerrojo)
            {
                if (layoutPedido) return;
                layoutPedido = true;
            }
            Ui(PasaLayout);
        }

        static void PasaLayout()
        {
            lock (Cerrojo) layoutPedido = false;
            var actividad = Actual;
            if (actividad == null || !actividad.Reanudada) return;
            var raiz = actividad.Window.DecorView;
            // The pass always measures 1080 x 1920 whatever RequestedOrientation holds, so a
            // landscape activity such as Captura is laid out in portrait here, while Android swaps
            // the screen's width and height.
            raiz.Measure(View.MeasureSpec.MakeMeasureSpec(AnchoPantalla, MeasureSpecMode.Exactly),
                View.MeasureSpec.MakeMeasureSpec(AltoPantalla, MeasureSpecMode.Exactly));
            raiz.Layout(0, 0, AnchoPantalla, AltoPantalla);
            foreach (var superficie in Vistas(raiz).OfType<SurfaceView>())
                superficie.Actualiza(true);
            Avisa();
        }

        public static IEnumerable<View> Vistas(View vista)
        {
            yield return vista;
            if (vista is ViewGroup grupo)
                for (int i = 0; i < grupo.ChildCount; i++)
                    foreach (var hija in Vistas(grupo.GetChildAt(i)))
                        yield return hija;
        }
        #endregion

        #region Recursos de la app
        static Type resource;

        /// <summary>The app's Resource class, named by its ResourceDesigner attribute.</summary>
        static Type Resource
        {
            get
            {
                if (resource == null || resource.Assembly != App)
                {
                    var atributo = App.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
                    resource = App.GetType(atributo.FullName, true);
                }
                return resource;
            }
        }

        public static string NombreRecurso(string clase, int id)
        {
            var campo = Resource.GetNestedType(clase)?.GetFields().FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id);
            return campo?.Name;
        }

        public static int IdRecurso(string clase, string nombre)
        {
            var campo = Resource.GetNestedType(clase)?.GetField(nombre);
            if (campo == null) throw new Android.Content.Res.Resources.NotFoundException(clase + "/" + nombre);
            return (int)campo.GetValue(null);
        }

        public static string Fichero(params string[] partes) => Path.Combine(new[] { CarpetaApp }.Concat(partes).ToArray());
        #endregion
    }
}
