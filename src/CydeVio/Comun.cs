/*
 * Static helpers shared by the app's screens: image conversion and scaling, lenient number and
 * date parsing, device and package details, and ready-made dialogs, toasts and share intents.
 * LoadHardInfo fills the static device fields once and raises LoadHardInfoCargado. The read-only
 * properties and Contacto read those fields later. The dialog, toast and wait helpers build their
 * views on BaseActivity.CurrentActivity unless a context is passed. ShowWait and ShowWaitClose
 * share one static progress dialog and are meant to be called in pairs around slow work. The share
 * helpers do their work on a thread-pool thread and close that wait dialog when they finish.
 */
using System;
using Android;
using Android.Net;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;

using System.Text;
using System.IO;
using Android.Util;
using Android.Content.PM;
using Android.Widget;
using System.Collections.Generic;
using INativeWrapper;
using CydeVio.LectorDni;

using Android.Views.InputMethods;

namespace CydeVio
{
    class Comun
    {
        //Variables con datos del HardWare y Software
        private static string _DeviceId;
        /// <summary>
        /// These fields stay null until LoadHardInfo runs, and the read-only properties below
        /// return them exactly as stored.
        /// </summary>
        private static string _Fabricante;
        private static string _Modelo;
        private static string _OSVersion;
        private static string _PackageVer;
        private static string _PackageName;

        //Variables para mensajes informativos al usuario
        private static Android.Widget.Toast toast;
        /// <summary>
        /// Holds only the dialog from the latest ShowWait call. A second ShowWait before
        /// ShowWaitClose overwrites it, so only the newer dialog can be closed here.
        /// </summary>
        private static ProgressDialog dialogEspera;
   
        /// <summary>
        /// Entrada must not be null. Its ToString text is cut to at most Tamano characters, so
        /// MaxTam("abcdef", 3) gives "abc" and shorter text comes back unchanged.
        /// </summary>
        public static String MaxTam(object Entrada, int Tamano)
        {
            string Salida = Entrada.ToString();
            if (Salida.Length > Tamano) Salida = Salida.Substring(0, Tamano);
            return Salida;
        }

        //***************************************************
        //Bitmaps
        //***************************************************
        public static Android.Graphics.Bitmap decodeImage(byte[] array)
        {
            Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
            options.InDither = false;
            options.InPurgeable = true;
            options.InInputShareable = true;
            // DecodeByteArray returns null when the bytes are not a decodable image, so callers
            // must check the result.
            return Android.Graphics.BitmapFactory.DecodeByteArray(array, 0, array.Length, options);

        }
        /// <summary>
        /// PNG is lossless, so the quality value of 100 has no effect. The bytes can be turned back
        /// into a bitmap with decodeImage.
        /// </summary>
        public static byte[] encodeImage(Android.Graphics.Bitmap Bmp)
        {
            using (MemoryStream Ms = new MemoryStream())
            {
                Bmp.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, Ms);
                return Ms.ToArray();
            }
        }

        public static Android.Graphics.Bitmap BitmapFromAssets(string Fichero)
        {
            Android.Graphics.Bitmap Salida;
            // Fichero is a path relative to the app's assets folder, and
            // BaseActivity.CurrentActivity must be set when this runs.
            using (Stream Flujo = BaseActivity.CurrentActivity.Assets.Open(Fichero))
            {
                Salida = Android.Graphics.BitmapFactory.DecodeStream(Flujo);
                Flujo.Flush();
                Flujo.Close();
                Flujo.Dispose();
            }

            return Salida;
        }

        /// <summary>
        /// Scales each axis on its own, so the aspect ratio is not kept. For example, 200x100 to
        /// 100x100 gives factors 0.5 and 1.0, which squashes the width only. The last argument
        /// turns on filtering while scaling.
        /// </summary>
        public static Android.Graphics.Bitmap RedimensionaImagen(Android.Graphics.Bitmap BitmapOrg, int w, int h)
        {
            // Cargamos la imagen y obtenemos su tamaño
            int width = BitmapOrg.Width;
            int height = BitmapOrg.Height;

            // Calculamos el nuevo tamaño
            int newWidth = w;
            int newHeight = h;

            // Calculamos el factor de escalado
            float scaleWidth = ((float)newWidth) / width;
            float scaleHeight = ((float)newHeight) / height;

            Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();

            // Realizamos el escalado
            matrix.PostScale(scaleWidth, scaleHeight);

            // Retornamos el resultado
            return Android.Graphics.Bitmap.CreateBitmap(BitmapOrg, 0, 0, width, height, matrix, true);
        }

        public static int StrtoInt(object Entrada)
        {
            // A null Entrada gives 0 from Convert.ToInt32, not the default. Text that is not a
            // whole number falls back to Defecto.
            return StrtoInt(Entrada, 0);
        }

        public static int StrtoInt(object Entrada, int Defecto)
        {
            int Salida = Defecto;
            try
            {
                // Non-integral numbers are rounded to the nearest even integer, so 2.5 becomes 2
                // and 3.5 becomes 4. A string such as "12.7" throws instead, so Defecto is
                // returned.
                Salida = Convert.ToInt32(Entrada);
            }
            catch { }

            return Salida;
        }

        //Evento cuando termina la carga
        public static event EventHandler LoadHardInfoCargado;

        /// <summary>
        /// Must run before Contacto or any read of the device properties, or those values stay
        /// null.
        /// </summary>
        public static void LoadHardInfo()
        {
            LoadHardInfo(BaseActivity.CurrentActivity);
        }

        public static void LoadHardInfo(Context Contexto)
        {
            _DeviceId = "";
            try
            {
                // The Android ID is read twice and kept only if both reads match; otherwise, or if
                // a read throws, _DeviceId is left empty.
                _DeviceId = Android.Provider.Settings.System.GetString(Contexto.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                string deviceId = Android.Provider.Settings.System.GetString(Contexto.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
                if (_DeviceId != deviceId) _DeviceId = "";
            }
            catch { }


            if (_DeviceId == null) _DeviceId = "";
            try
            {
                // A non-null telephony device ID replaces the Android ID, with the same
                // double-read check. Any exception, such as a missing phone-state permission,
                // keeps whatever value was already set.
                var TelephonyManager = (Android.Telephony.TelephonyManager)Contexto.GetSystemService(Context.TelephonyService);
                if (TelephonyManager.DeviceId != null)
                {
                    _DeviceId = TelephonyManager.DeviceId;
                    string deviceId = ((Android.Telephony.TelephonyManager)Contexto.GetSystemService(Context.TelephonyService)).DeviceId;
                    if (_DeviceId != deviceId) _DeviceId = "";
                }
            }
            catch { }

            _Fabricante = Android.OS.Build.Manufacturer;
            _Modelo = Android.OS.Build.Model;
            _OSVersion = Android.OS.Build.VERSION.Release;
            // This call is outside any try block, so if it throws, the fields after it are not set
            // and LoadHardInfoCargado is not raised.
            _PackageVer = Contexto.PackageManager.GetPackageInfo(Contexto.PackageName, PackageInfoFlags.MetaData).VersionName;
            _PackageName = Contexto.PackageName;

            // Subscribers get a null sender and empty arguments. They must read the static
            // properties to get the values.
            if (LoadHardInfoCargado != null) LoadHardInfoCargado(null, new EventArgs());
        }

        public static string DeviceId
        {
            get { return _DeviceId; }
        }
        public static string Fabricante
        {
            get { return _Fabricante; }
        }
        public static string Modelo
        {
            get { return _Modelo; }
        }
        public static string OSVersion
        {
            get { return _OSVersion; }
        }
        public static string PackageVer
        {
            get { return _PackageVer; }
        }
        public static string PackageName
        {
            get { return _PackageName; }
        }

        /// <summary>
        /// Returns the distance to whichever bound is nearer. For Valor 7 in [0, 10], the distances
        /// are 3 and 7, so it returns 3. A value outside the range gives a negative result, for
        /// example -2 for Valor 12.
        /// </summary>
        public static int NumeroMaxCercado(int Valor, int Min, int Max)
        {
            int DistanciaMax = Max - Valor;
            int DistanciaMin = Valor - Min;
            if (DistanciaMax < DistanciaMin) return DistanciaMax;
            return DistanciaMin;
        }

        /// <summary>
        /// Returns the element nearest to Valor. For 7 in {0, 5, 10}, the distances are 7, 2 and 3,
        /// so it returns 5. On a tie the first element wins because the comparison is strict, and
        /// an empty array returns Valor itself.
        /// </summary>
        public static int NumeroMaxCercado(int Valor, int[] Valores)
        {
            int Cercano = Valor;
            int MenorDistancia = int.MaxValue;
            foreach (int Val in Valores)
            {
                int Distancia = Valor - Val;
                if (Distancia < 0) Distancia *= -1;
                if (MenorDistancia > Distancia)
                {
                    MenorDistancia = Distancia;
                    Cercano = Val;
                }
            }
            return Cercano;
        }

        /// <summary>
        /// Muestra un MessageBox
        /// </summary>
        public static void ShowMessage(string Mensaje)
        {
            // Uses the app_name string resource as the title.
            ShowMessage(Mensaje, BaseActivity.CurrentActivity.Resources.GetString(Resource.String.app_name));
        }

        public static void ShowMessage(string Mensaje, string Titulo)
        {
            ShowMessage(Mensaje, Titulo, false);
        }

        /// <summary>
        /// Builds and shows the dialog at once, so it must run on the UI thread; worker threads
        /// wrap it in RunOnUiThread, as CompartirFacebook does. When esHtml is true, the text is
        /// parsed by Html.FromHtml into a TextView that replaces the plain message.
        /// </summary>
        public static void ShowMessage(string Mensaje, string Titulo, bool esHtml, Context context = null)
        {
            if (context == null)
                context = BaseActivity.CurrentActivity;
            var alertDialog = new AlertDialog.Builder(context).Create();
            alertDialog.SetCancelable(true);
            alertDialog.SetCanceledOnTouchOutside(true);
            alertDialog.SetIcon(Resource.Drawable.icon);
            alertDialog.SetTitle(Titulo);
            if (esHtml)
            {
                var tvmsg = new TextView(BaseActivity.CurrentActivity);
                tvmsg.SetTextColor(Android.Graphics.Color.Argb(255, 255, 255, 255));
                tvmsg.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
                tvmsg.SetPadding(10, 10, 10, 10);
                tvmsg.SetText(Android.Text.Html.FromHtml(Mensaje), TextView.BufferType.Spannable);
                alertDialog.SetView(tvmsg);
            }
            else
            {
                alertDialog.SetMessage(Mensaje);
            }
            alertDialog.Show();
        }

        /// <summary>
        /// Muestra Propmt
        /// </summary>
        public static void ShowInputPrompt(string Mensaje, string Titulo, EventHandler ShowInputPromptFinalizado)
        {
            // Shows a title, a prompt line and a single-line text box with Aceptar and Cancelar
            // buttons.
            var alertDialog = new AlertDialog.Builder(BaseActivity.CurrentActivity).Create();
            alertDialog.SetCancelable(true);
            alertDialog.SetCanceledOnTouchOutside(true);
            alertDialog.SetIcon(Resource.Drawable.icon);
            alertDialog.SetTitle(Titulo);

            LinearLayout mLinear = new LinearLayout(BaseActivity.CurrentActivity);
            mLinear.Orientation = Android.Widget.Orientation.Vertical;

            var input = new EditText(BaseActivity.CurrentActivity);
            input.SetSingleLine(true);
            input.SetPadding(10, 10, 10, 10);

            TextView textoPrompt = new TextView(BaseActivity.CurrentActivity);
            textoPrompt.SetTextColor(Android.Graphics.Color.Argb(255, 255, 255, 255));
            textoPrompt.SetTextSize(Android.Util.ComplexUnitType.Sp, 16);
            textoPrompt.SetPadding(10, 10, 10, 10);
            textoPrompt.Text = Mensaje;

            mLinear.AddView(textoPrompt);
            mLinear.AddView(input);
            alertDialog.SetView(mLinear);

            alertDialog.SetButton("Aceptar", delegate
            {
                // The typed text is passed as the sender argument and the EventArgs are null, so
                // the handler must cast sender to string.
                if (ShowInputPromptFinalizado != null)
                    ShowInputPromptFinalizado(input.Text, null);
                alertDialog.Cancel();
            });

            alertDialog.SetButton2("Cancelar", delegate
            {
                // Cancelling, tapping outside or pressing back calls no handler at all.
                alertDialog.Cancel();
            });

            alertDialog.Show();
        }

        /// <summary>
        /// Muestra un cuadro de diálogo con una pregunta.
        /// </summary>
        /// <param name="Mensaje">Texto de la pregunta</param>
        /// <param name="Titulo">Título de la venta</param>
        /// <param name="RespuestaPositiva">Evento de aceptación</param>
        /// <param name="RespuestaNegativa">Evento de cancelación</param>
        public static void ShowPregunta(string Mensaje, string Titulo, EventHandler RespuestaPositiva, EventHandler RespuestaNegativa)
        {
            ShowPregunta(Mensaje, Titulo, RespuestaPositiva, RespuestaNegativa, null);
        }

        public static void ShowPregunta(string Mensaje, string Titulo, EventHandler RespuestaPositiva, EventHandler RespuestaNegativa, object Sender)
        {
            ShowPregunta(Mensaje, Titulo, RespuestaPositiva, RespuestaNegativa, Sender, true);
        }

        /// <summary>
        /// Sender is passed unchanged to whichever handler runs, with null EventArgs. Closing the
        /// dialog in any way other than its buttons calls neither handler.
        /// </summary>
        public static void ShowPregunta(string Mensaje, string Titulo, EventHandler RespuestaPositiva, EventHandler RespuestaNegativa, object Sender, bool SegundoBoton, Context context = null)
        {
            if (context == null)
                context = BaseActivity.CurrentActivity;
            var alertDialog = new AlertDialog.Builder(context).Create();
            alertDialog.SetTitle(Titulo);
            alertDialog.SetMessage(Mensaje);
            alertDialog.SetButton("Aceptar", delegate
            {
                if (RespuestaPositiva != null)
                    RespuestaPositiva(Sender, null);

                alertDialog.Cancel();
            });

            // With SegundoBoton false, only Aceptar is shown and RespuestaNegativa is never
            // called.
            if (SegundoBoton)
            {
                alertDialog.SetButton2("Cancelar", delegate
                {
                    if (RespuestaNegativa != null)
                        RespuestaNegativa(Sender, null);

                    alertDialog.Cancel();
                });
            }

            alertDialog.SetIcon(Resource.Drawable.icon);
            alertDialog.Show();
        }

        // Convertir doubles, ints
        public static int ToInt(object Entrada)
        {
            return ToInt(Entrada, 0);
        }

        public static int ToInt(object Entrada, int Defecto)
        {
            // Behaves like StrtoInt: null becomes 0, numbers are rounded to even, and text that
            // fails to parse gives Defecto.
            try
            {
                return Convert.ToInt32(Entrada);
            }
            catch { }

            return Defecto;
        }

        public static DateTime ToDateTime(object Entrada)
        {
            // The default is the current time at the moment of the call.
            return ToDateTime(Entrada, DateTime.Now);
        }

        public static DateTime ToDateTime(object Entrada, DateTime Defecto)
        {
            try
            {
                // A null Entrada throws here and is caught, so both null and empty text return
                // Defecto.
                if (String.IsNullOrEmpty(Entrada.ToString()))
                    return Defecto;
                return Convert.ToDateTime(Entrada);
            }
            catch { }

            return Defecto;
        }
        
        public static void ShowToastDebug(string Mensaje)
        {
            ShowToastDebug(null, Mensaje);
        }
        public static void ShowToastDebug(Context Contexto, string Mensaje)
        {
            // Only messages that start with "|" are shown; all other messages are ignored.
            if (Mensaje.StartsWith("|"))
            {
                // Every "|" is removed, not just the first one, so "|Error|x" is shown as
                // "Errorx".
                Mensaje = Mensaje.Replace("|", "");
                try
                {
                    Comun.ShowMessage(Mensaje);
                }
                catch
                {
                    // The toast fallback is used only when ShowMessage throws and a context was
                    // given. The one-argument overload passes null, so it has no fallback.
                    if (Contexto != null)
                        Toast.MakeText(Contexto, Mensaje, ToastLength.Long).Show();
                }
            }
        }

        public static void ShowToast(string Mensaje)
        {
            // Keeps the new toast in the static field so that CancelToast can hide it; each call
            // replaces the stored toast.
            toast = Toast.MakeText(BaseActivity.CurrentActivity, Mensaje, ToastLength.Long);
            toast.Show();
        }

        /// <summary>
        /// Cancels the last toast that ShowToast showed.
        /// </summary>
        public static void CancelToast()
        {
            if (toast != null)
                toast.Cancel();
        }

        public static void ShowWait()
        {
            ShowWait("Procesando...", false);
        }

        public static void ShowWait(string Mensaje, bool Cancelable = false)
        {
            // Creates a new dialog on each call, on the current activity. By default it cannot be
            // closed by the user, so a ShowWaitClose call must follow.
            dialogEspera = new ProgressDialog(BaseActivity.CurrentActivity);
            dialogEspera.SetCancelable(Cancelable);
            dialogEspera.SetMessage(Mensaje);
            dialogEspera.Show();
        }

        /// <summary>
        /// Calling this again, or without an open dialog, does nothing. Errors from Dismiss are
        /// swallowed, and the field is always cleared.
        /// </summary>
        public static void ShowWaitClose()
        {
            if (dialogEspera != null)
            {
                try
                {
                    if (dialogEspera.IsShowing) dialogEspera.Dismiss();
                }
                catch { }

                dialogEspera = null;
            }
        }

        public static void Contacto()
        {
            Comun.ShowWait();
            string Cuerpo = "";
            Cuerpo += "\nTelmevexDroid V" + Comun.PackageVer;
            // Depends on LoadHardInfo having run; in C#, a null value joins the text as an empty
            // string.
            Cuerpo += "\n" + Comun.Fabricante + " " + Comun.Modelo + " Android V" + Comun.OSVersion;
            // The chooser is started and the wait dialog is closed from the thread-pool thread,
            // not the UI thread.
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                var email = new Intent(Android.Content.Intent.ActionSend);
                email.SetType("text/html");
                email.PutExtra(Intent.ExtraSubject, "Contacto");
                email.PutExtra(Intent.ExtraText, Cuerpo);
                email.PutExtra(Intent.ExtraEmail, new String[] { "soporte@telmevex.example" });
                BaseActivity.CurrentActivity.StartActivity(Intent.CreateChooser(email, "Contactar por..."));
                Comun.ShowWaitClose();
            });
        }
        public static void Compartir(String Titulo, String Cuerpo)
        {
            Comun.ShowWait();
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                var email = new Intent(Android.Content.Intent.ActionSend);
                email.SetType("text/plain");
                email.PutExtra(Intent.ExtraSubject, Titulo);
                email.PutExtra(Intent.ExtraText, Cuerpo);
                BaseActivity.CurrentActivity.StartActivity(Intent.CreateChooser(email, "Compartir con..."));
                Comun.ShowWaitClose();
            });
        }

        /// <summary>
        /// The wait dialog stays up until a matching app is launched or the not-found message is
        /// shown.
        /// </summary>
        public static void CompartirFacebook(String Titulo, String Cuerpo)
        {
            Comun.ShowWait();
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                var shareIntent = new Intent(Android.Content.Intent.ActionSend);
                shareIntent.SetType("text/plain");
                shareIntent.PutExtra(Intent.ExtraText, Cuerpo);
                // Lists every activity that can take a plain-text send intent.
                IList<ResolveInfo> resInfo = BaseActivity.CurrentActivity.PackageManager.QueryIntentActivities(shareIntent, 0);
                foreach (var resInf in resInfo)
                {
                    // Picks the first activity whose class name contains "facebook", in lower
                    // case, and targets it directly as a new task.
                    if (resInf.ActivityInfo.Name.Contains("facebook"))
                    {
                        ActivityInfo activity = resInf.ActivityInfo;
                        ComponentName name = new ComponentName(activity.ApplicationInfo.PackageName, activity.Name);
                        shareIntent.AddCategory(Intent.CategoryLauncher);
                        shareIntent.SetFlags(ActivityFlags.ResetTaskIfNeeded | ActivityFlags.NewTask);
                        shareIntent.SetComponent(name);
                        BaseActivity.CurrentActivity.StartActivity(shareIntent);
                        Comun.ShowWaitClose();
                        return;
                    }
                }
                // When no activity matches, the wait dialog is closed and the notice is shown on
                // the UI thread.
                Comun.ShowWaitClose();
                BaseActivity.CurrentActivity.RunOnUiThread(() =>
                {
                    Comun.ShowMessage("Tienes que instalar la aplicacción de Facebook para Android", "Facebook");
                });
            });
        } 

        public static void CompartirTwitter(String Titulo, String Cuerpo)
        {
            Comun.ShowWait();
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                var shareIntent = new Intent(Android.Content.Intent.ActionSend);
                shareIntent.SetType("text/plain");
                shareIntent.PutExtra(Intent.ExtraText, Cuerpo);
                IList<ResolveInfo> resInfo = BaseActivity.CurrentActivity.PackageManager.QueryIntentActivities(shareIntent, 0);
                foreach (var resInf in resInfo)
                {
                    // Here the class name must match exactly, unlike the substring test in
                    // CompartirFacebook.
                    if ("com.twitter.android.PostActivity".Equals(resInf.ActivityInfo.Name))
                    {
                        ActivityInfo activity = resInf.ActivityInfo;
                        ComponentName name = new ComponentName(activity.ApplicationInfo.PackageName, activity.Name);
                        shareIntent.AddCategory(Intent.CategoryLauncher);
                        shareIntent.SetFlags(ActivityFlags.ResetTaskIfNeeded | ActivityFlags.NewTask);
                        shareIntent.SetComponent(name);
                        BaseActivity.CurrentActivity.StartActivity(shareIntent);
                        Comun.ShowWaitClose();
                        return;
                    }
                }
                Comun.ShowWaitClose();
                BaseActivity.CurrentActivity.RunOnUiThread(() =>
                {
                    Comun.ShowMessage("Tienes que instalar la aplicacción de Twitter para Android", "Twitter");
                });
            });
        }

        /// <summary>
        /// Activa o desactiva el teclado virtual
        /// </summary>
        /// <param name="Activado">Si es true activado, si es false desactivado</param>
        public static void TecladoVirtual(bool Activado, Activity activity)
        {
            // A null activity falls back to BaseActivity.CurrentActivity, and the method returns
            // quietly if that is null too.
            if (activity == null)
            {
                activity = BaseActivity.CurrentActivity;
                if (activity == null) return;
            }
            InputMethodManager inputManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            if (Activado)
            {
                // This toggles the keyboard rather than forcing it open, so if it is already
                // visible the call can hide it.
                inputManager.ToggleSoftInput(ShowFlags.Implicit, HideSoftInputFlags.ImplicitOnly);
            }
            else
            {
                // Hiding needs a focused view for its window token; with no focused view, nothing
                // happens.
                if (activity.CurrentFocus != null)
                    inputManager.HideSoftInputFromWindow(
                       activity.CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
        }
    }
}
