// Stand-in for Mono.Android's Android.App: activities with their lifecycle, fragments and
// dialogs, run by the host in Anfitrion.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    public class Application : Context
    {
        public static Context Context => Anfitrion.Aplicacion;
        public override Context ApplicationContext => this;
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context contexto) { DecorView = new Android.Widget.FrameLayout(contexto); }
        public View DecorView { get; }
    }

    public class Activity : Context
    {
        readonly List<Fragment> fragmentos = new List<Fragment>();
        ScreenOrientation orientacion = ScreenOrientation.Unspecified;

        public Activity()
        {
            Window = new Window(this);
            FragmentManager = new FragmentManager(this);
        }

        public Intent Intent { get; set; }
        public Window Window { get; }
        public IWindowManager WindowManager { get; } = new WindowManager();
        public FragmentManager FragmentManager { get; }
        public Application Application => Anfitrion.Aplicacion;
        internal bool Reanudada { get; private set; }
        public View CurrentFocus { get; set; }

        public ScreenOrientation RequestedOrientation
        {
            get => orientacion;
            set { orientacion = value; Anfitrion.Avisa(); }
        }

        public override string ToString() => GetType().FullName;

        protected internal virtual void OnCreate(Bundle bundle) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnDestroy() { }
        public virtual void OnContentChanged() { }
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layout)
        {
            var decor = (ViewGroup)Window.DecorView;
            decor.RemoveAllViews();
            decor.AddView(LayoutInflater.From(this).Inflate(layout, decor, false));
            OnContentChanged();
            Anfitrion.PideLayout();
        }

        public View FindViewById(int id) => Anfitrion.Vistas(Window.DecorView).FirstOrDefault(v => v.Id == id);

        public void RunOnUiThread(Action accion)
        {
            if (Anfitrion.EnHiloUi) accion(); else Anfitrion.Ui(accion);
        }

        public void Finish()
        {
            Anfitrion.Ui(() => Anfitrion.Termina(this));
        }

        internal void Anade(Fragment f) => fragmentos.Add(f);

        internal void Crea()
        {
            OnCreate(null);
            OnStart();
            foreach (var f in fragmentos.ToArray()) f.OnStart();
        }

        internal void Reanuda()
        {
            OnResume();
            Reanudada = true;
            foreach (var f in fragmentos.ToArray()) f.OnResume();
            Anfitrion.PideLayout();
        }

        internal void Pausa()
        {
            if (!Reanudada) return;
            Reanudada = false;
            foreach (var f in fragmentos.ToArray()) f.OnPause();
            OnPause();
        }

        /// <summary>The window is hidden: its surfaces are destroyed.</summary>
        internal void Para()
        {
            foreach (var s in Anfitrion.Vistas(Window.DecorView).OfType<SurfaceView>()) s.Actualiza(false);
            foreach (var f in fragmentos.ToArray()) f.OnStop();
            OnStop();
        }

        internal void Destruye()
        {
            foreach (var f in fragmentos.ToArray()) f.OnDestroy();
            OnDestroy();
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public View View { get; internal set; }
        public bool HasOptionsMenu { get; private set; }

        public void SetHasOptionsMenu(bool valor) => HasOptionsMenu = valor;
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroy() { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity actividad;
        readonly List<Action> pendientes = new List<Action>();
        internal FragmentManager(Activity a) { actividad = a; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Pon(Action a) { pendientes.Add(a); Anfitrion.Ui(() => ExecutePendingTransactions()); }

        public bool ExecutePendingTransactions()
        {
            var lista = pendientes.ToArray();
            pendientes.Clear();
            foreach (var a in lista) a();
            return lista.Length > 0;
        }

        internal void Anade(int contenedor, Fragment fragmento)
        {
            fragmento.Activity = actividad;
            actividad.Anade(fragmento);
            fragmento.OnCreate(null);
            var grupo = (ViewGroup)actividad.FindViewById(contenedor);
            fragmento.View = fragmento.OnCreateView(LayoutInflater.From(actividad), grupo, null);
            if (fragmento.View != null) grupo.AddView(fragmento.View);
            fragmento.OnActivityCreated(null);
            if (actividad.Reanudada) { fragmento.OnStart(); fragmento.OnResume(); }
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> pasos = new List<Action>();
        internal FragmentTransaction(FragmentManager m) { manager = m; }

        public FragmentTransaction Add(int contenedor, Fragment fragmento) { pasos.Add(() => manager.Anade(contenedor, fragmento)); return this; }
        /// <summary>
        /// Commit always returns 0 here, while Android returns the back-stack entry's id only after
        /// AddToBackStack and a negative number otherwise.
        /// </summary>
        public int Commit() { var lista = pasos.ToArray(); manager.Pon(() => Array.ForEach(lista, p => p())); return 0; }
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context contexto) { Contexto = contexto; }
        internal Context Contexto { get; }
        public bool Cancelable { get; private set; } = true;
        public bool IsShowing { get; private set; }
        public string Titulo { get; private set; }
        public string Mensaje { get; private set; }

        public void SetCancelable(bool valor) => Cancelable = valor;
        /// <summary>
        /// The value is dropped here, while on Android it decides whether a touch outside the
        /// window cancels the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool valor) { }
        public void SetTitle(string titulo) { Titulo = titulo; Anfitrion.Avisa(); }
        public void SetMessage(string mensaje) { Mensaje = mensaje; Anfitrion.Avisa(); }
        public void Show() { IsShowing = true; Anfitrion.Muestra(this); }
        public void Dismiss() { IsShowing = false; Anfitrion.Cierra(this); }
        /// <summary>
        /// Cancel here only dismisses the dialog, while Android's Cancel also calls the dialog's
        /// cancel listener, which this stub cannot register.
        /// </summary>
        public void Cancel() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context contexto) : base(contexto) { }
        readonly List<(string Texto, EventHandler<DialogClickEventArgs> Accion, int Cual)> botones = new List<(string, EventHandler<DialogClickEventArgs>, int)>();

        public int Icono { get; private set; }
        public View Vista { get; private set; }
        public string[] Botones => botones.Select(b => b.Texto).ToArray();

        public void SetIcon(int icono) => Icono = icono;
        public void SetView(View vista) => Vista = vista;
        public void SetButton(string texto, EventHandler<DialogClickEventArgs> accion) => PonBoton(texto, accion, -1);
        public void SetButton2(string texto, EventHandler<DialogClickEventArgs> accion) => PonBoton(texto, accion, -2);

        void PonBoton(string texto, EventHandler<DialogClickEventArgs> accion, int cual)
        {
            botones.RemoveAll(b => b.Cual == cual);
            botones.Add((texto, accion, cual));
        }

        /// <summary>A tap on the button with that text: its handler runs and the dialog closes.</summary>
        public bool Pulsa(string texto)
        {
            var boton = botones.FirstOrDefault(b => b.Texto == texto);
            if (boton.Texto == null) return false;
            boton.Accion?.Invoke(this, new DialogClickEventArgs(boton.Cual));
            Dismiss();
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context contexto;
            public Builder(Context contexto) { this.contexto = contexto; }
            public AlertDialog Create() => new AlertDialog(contexto);
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context contexto) : base(contexto) { }
    }
}
