/*
 * Base for the app's activities: it installs process-wide crash logging once, tracks the current
 * and previous activity in static fields, caches and later recycles bitmaps, and rescales layouts
 * to the screen. Screen size, density and the two scale factors are static and computed lazily
 * from whichever activity reads them first. OnStop resets them, so the next read recomputes them.
 * With AutoRedimension set, each content change walks the whole view tree and multiplies paddings,
 * sizes, margins and text sizes by ScreenModificador. LanzaEnOtroHilo runs a handler once after a
 * delay, optionally on CurrentActivity's UI thread.
 */
using Android.App;
using Android.OS;
using System.Diagnostics;
using Android.Util;
using System;
using System.Threading;
using System.Collections.Generic;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Media;
using Android.Graphics;
using Android.Content;



namespace CydeVio
{
	public class BaseActivity : Android.App.Activity
	{
		#region Control de Excepciones y de Finalizacion de los Activities y Recoleccion de RAM

		/// <summary>
		/// Static, so both unhandled-exception handlers are attached only by the first activity
		/// constructed, not once per activity.
		/// </summary>
		private static bool ControlExcepcion=false;

		/// <summary>
		/// Time of the last reported error; TrataError ignores any error within five seconds of it.
		/// </summary>
		private static DateTime FechaUltError=DateTime.MinValue;
		public static BaseActivity CurrentActivity; // siempre apunta al ultimo activity en ser creado ( con OnCreate )
		public static BaseActivity LastActivity; // siempre apunta al penultimo activity creado

		/// <summary>
		/// The culture set at the end applies only to the thread that constructs the activity.
		/// </summary>
		public BaseActivity()
		{
			if (!ControlExcepcion) {
				Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += new EventHandler<Android.Runtime.RaiseThrowableEventArgs> (AndroidEnvironment_UnhandledExceptionRaiser);
				AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			}
			ControlExcepcion= true;

			if (this!=CurrentActivity) // controlamos el activity actual
				LastActivity =CurrentActivity; // si ya estan apuntando al mismo Activity no cambiamos LastActivity
			CurrentActivity = this;

			// Establezco cultura para date time
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo ("es-ES");
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo ("es-ES");

		}

		protected override void OnStop ()
		{
			// Clearing the shared flag makes the next screen-value read recompute, e.g. after a
			// rotation swaps width and height.
			CargadosValoresPantalla=false;
			base.OnStop ();
		}


		protected override void OnCreate(Android.OS.Bundle bundle)
		{

			// Takes the text after the last '.', so a ToString of "a.b.Main" gives "Main".
			string nombreActivity=this.ToString().Split('.')[this.ToString().Split('.').Length -1];

			Android.Util.Log.Info("Zenvomex","Activity "+nombreActivity+" iniciado");

			base.OnCreate (bundle);
		}

		public static void AndroidEnvironment_UnhandledExceptionRaiser (object sender, Android.Runtime.RaiseThrowableEventArgs e)
		{
			TrataError (e.Exception);
			// Setting Handled tells the Android runtime the throwable has been dealt with.
			e.Handled = true; 
		}

		private static void CurrentDomain_UnhandledException (object sender, UnhandledExceptionEventArgs e)
		{
			TrataError ((Exception)e.ExceptionObject);
		}

		private static void TrataError(Exception e){

			// Throttles reporting: a second error within five seconds of the last one is dropped
			// entirely, not even logged.
			if (DateTime.Now - FechaUltError < new TimeSpan(0, 0, 5)) {
				return;
			}
			FechaUltError = DateTime.Now;
			Comun.ShowToastDebug ("Trata:");

			// The message toast is wrapped in try/catch so a failure while showing it does not
			// stop the logging below.
			try {
				Comun.ShowToastDebug ("Trata:" + e.Message);
			} catch {
			}
			Android.Util.Log.Error ("Zenvomex", e.Message);
			Exception innerException=e.InnerException;
			int iniException = 0;
			while(innerException !=null)
				{
				Android.Util.Log.Error ("Zenvomex", innerException.Message);
				innerException=innerException.InnerException;
				iniException++;
				// Caps the chain walk: at most 11 inner-exception messages are logged, because the
				// counter breaks only after exceeding 10.
				if (iniException>10){
					break;
				}

				} 
			Android.Util.Log.Error ("Zenvomex","StackTrace: "+ e.StackTrace);
		}

		protected override void OnDestroy()
		{
			string nombreActivity=this.ToString().Split('.')[this.ToString().Split('.').Length -1];

			Android.Util.Log.Info("Zenvomex","Activity "+nombreActivity+" destruido");

			// Recycles every bitmap registered through AddReciclar, skipping ones already
			// recycled, so their memory is freed when the activity goes.
			foreach(Android.Graphics.Bitmap bmp in Bmps){

				if (!bmp.IsRecycled){

					bmp.Recycle ();

				}
			}
			foreach(ImageView img in BmpsDrawable){

				// Assumes each registered ImageView holds a BitmapDrawable; any other drawable
				// type makes this cast throw.
				if (!((BitmapDrawable)img.Drawable).Bitmap.IsRecycled){

					((BitmapDrawable)img.Drawable).Bitmap.Recycle ();

				}
			}

			base.OnDestroy();
			LiberarRecursos();
		}

		#endregion
		#region Cache Bmps
		/// <summary>
		/// Per-activity cache keyed by name. The first request decodes the bitmap and registers it
		/// for recycling; later requests return the same instance whatever data is passed.
		/// </summary>
		private Dictionary<string,Android.Graphics.Bitmap> _CacheBmps=new Dictionary<string, Android.Graphics.Bitmap>();

		private List<Android.Graphics.Bitmap> Bmps= new List<Android.Graphics.Bitmap>();

		private List<ImageView> BmpsDrawable=new List<ImageView>();



		public Android.Graphics.Bitmap CacheBmps(string Nombre,byte[] Datos){

			lock (_CacheBmps) {

				if(!_CacheBmps.ContainsKey(Nombre)){

					// A null decode result is still cached under the name; AddReciclar then
					// ignores it.
					_CacheBmps.Add (Nombre, Comun.decodeImage (Datos));
					this.AddReciclar(_CacheBmps [Nombre]);
				}

			}


			return _CacheBmps [Nombre];
		}

		public Android.Graphics.Bitmap CacheBmpsAssets(string Nombre){

			lock (_CacheBmps) {

				if(!_CacheBmps.ContainsKey(Nombre)){

					_CacheBmps.Add (Nombre, Comun.BitmapFromAssets (Nombre));
					this.AddReciclar(_CacheBmps [Nombre]);
				}
			}
			return _CacheBmps [Nombre];
		}

		/// <summary>
		/// Registered bitmaps are recycled in OnDestroy, so they must not be used after this
		/// activity is destroyed.
		/// </summary>
		public void AddReciclar(Android.Graphics.Bitmap Bmp){
			if (Bmp!=null) {
				Bmps.Add (Bmp);
			}
		}

		/// <summary>
		/// Only a BitmapDrawable has an underlying bitmap to register; any other drawable is
		/// ignored.
		/// </summary>
		public void AddReciclar(Android.Graphics.Drawables.Drawable Drw){

			BitmapDrawable draw=Drw as BitmapDrawable;
			if (draw != null) {
				this.AddReciclar (draw.Bitmap);
			} 



		}

		/// <summary>
		/// Stores the view, not its bitmap, so OnDestroy recycles whatever bitmap the view shows at
		/// that moment.
		/// </summary>
		public void AddReciclar(ImageView Img){

			if (Img!=null) {
				BmpsDrawable.Add (Img);
			}

		}

		public void AddReciclar(){

		}

		#endregion

		#region Comun

		/// <summary>
		/// Resuming makes this the current activity again, keeping CurrentActivity pointing here
		/// for LanzaEnOtroHilo and PxToSp after returning from another screen.
		/// </summary>
		protected override void OnResume ()
		{
			base.OnResume ();

			if (this!=CurrentActivity) // controlamos el activity actual
				LastActivity =CurrentActivity; // si ya estan apuntando al mismo Activity no cambiamos LastActivity
			CurrentActivity = this;

		}

		#endregion
		#region Tratamiento Pantalla SP

		private static int _DensityDpi=0;
		private static int _ScreenWidth=0;
		private static int _ScreenHeight=0;
		private static float _ScreenModificadorV=0;
		private static float _ScreenModificadorH=0;
		/// <summary>
		/// Shared by all activities: the first activity to read a screen value fixes the values
		/// until some activity's OnStop clears this flag.
		/// </summary>
		private static bool CargadosValoresPantalla = false;

		public int DensityDpi{
			get{
				if(!CargadosValoresPantalla){
					this.CargaValoresPantalla();
				}
				return _DensityDpi;
			}
		}

		public int ScreenWidth{
			get{
				if(!CargadosValoresPantalla){
					this.CargaValoresPantalla();
				}
				return _ScreenWidth;
			}
		}

		public int ScreenHeight{
			get{
				if(!CargadosValoresPantalla){
					this.CargaValoresPantalla();
				}
				return _ScreenHeight;
			}
		}

		/// <summary>
		/// Returns the smaller of the two factors so content scaled by it fits both dimensions.
		/// Reading ScreenModificadorV first triggers loading, which the backing fields alone would
		/// not.
		/// </summary>
		public float ScreenModificador{
			get{
				if (ScreenModificadorV < ScreenModificadorH) {
					return _ScreenModificadorV;
				} else {
					return _ScreenModificadorH;
				}
			}
		}

		public float ScreenModificadorV{
			get{
				if(!CargadosValoresPantalla){
					this.CargaValoresPantalla();
				}
				return _ScreenModificadorV;
			}
		}

		public float ScreenModificadorH{
			get{
				if(!CargadosValoresPantalla){
					this.CargaValoresPantalla();
				}
				return _ScreenModificadorH;
			}
		}

		private void CargaValoresPantalla(){
			if (CargadosValoresPantalla) {
				return;
			}
			var fontScale = Resources.Configuration.FontScale;

			// Set before computing so the property reads below, which check this flag, return the
			// fields instead of re-entering this method.
			CargadosValoresPantalla = true;
			var disp = WindowManager.DefaultDisplay;
			Point size=new Point();
			disp.GetSize (size);

			var dm = new DisplayMetrics ();
			disp.GetMetrics (dm);

			_DensityDpi= (int)dm.DensityDpi;
			// Dimensions are divided by the font scale, so a larger system font lowers them, e.g.
			// 1920 at scale 1.25 becomes 1536.
			_ScreenHeight= Comun.ToInt(size.Y/fontScale);
			_ScreenWidth = Comun.ToInt(size.X/fontScale);

			// Factors compare against a 480x800 reference at 240 dpi, swapped in landscape. For
			// example, portrait 1080x1920 at 480 dpi gives V = 1920/800*0.5 = 1.2 and H =
			// 1080/480*0.5 = 1.125.
			if (size.Y >size.X ) {
				_ScreenModificadorV= this.ScreenHeight/800f*(240f/this.DensityDpi);
				_ScreenModificadorH= this.ScreenWidth/480f*(240f/this.DensityDpi);
			} else {
				_ScreenModificadorV= this.ScreenHeight/480f*(240f/this.DensityDpi);
				_ScreenModificadorH= this.ScreenWidth/800f*(240f/this.DensityDpi);
			}
		}

		/// <summary>
		/// Appends every descendant depth-first, each parent before its children; the root group
		/// itself is not added.
		/// </summary>
		protected  void ColeccionControles(ViewGroup mViewGroup,ref List<View> Controles) {

			for (int i = 0; i < mViewGroup.ChildCount; i++) {
				View childView = mViewGroup.GetChildAt (i);
				Controles.Add (childView);
				ViewGroup Grupo=childView as ViewGroup;

				if (Grupo !=null) {
					this.ColeccionControles (Grupo, ref Controles);
				}
			}
		}

		/// <summary>
		/// Convert.ToInt32 rounds half to even, so a scaled value of 2.5 becomes 2 and 3.5 becomes
		/// 4.
		/// </summary>
		public int SpToRl(int Valor){
			return Convert.ToInt32 (this.SpToRl ((float)Valor));
		}

		public float SpToRl(float Valor){
			return Valor * this.ScreenModificador;
		}


		public int SpToRlH(int Valor){
			return Convert.ToInt32 (this.SpToRlH ((float)Valor));
		}

		public float SpToRlH(float Valor){
			return Valor * this.ScreenModificadorH;
		}

		/// <summary>
		/// Converts the input as dp to pixels, then scales by the smaller screen factor.
		/// </summary>
		public float PxToRl(float Entrada){

			float valor=this.PxToSp (Entrada);
			return SpToRl (valor);

		}

		public int PxToRl(int Entrada){
			return Convert.ToInt32 (this.PxToRl ((float)Entrada));
		}

		public float PxToRlH(float Entrada){

			float valor=this.PxToSp (Entrada);
			return SpToRlH (valor);

		}

		public int PxToRlH(int Entrada){
			return Convert.ToInt32 (this.PxToRlH ((float)Entrada));
		}

		/// <summary>
		/// Treats Entrada as dp and returns pixels using CurrentActivity's metrics, e.g. 10 at
		/// density 3 gives 30.
		/// </summary>
		public float PxToSp (float Entrada)
		{
			return TypedValue.ApplyDimension (ComplexUnitType.Dip, Entrada, BaseActivity.CurrentActivity.Resources.DisplayMetrics);
		}

		public int PxToSp (int Entrada)
		{
			return Convert.ToInt32 (this.PxToSp ((float)Entrada));
		}
		private bool _AutoRedimension=false;
//función para que el tamaño de las letras sea proporcional a la resolución de la pantalla
		public bool AutoRedimension{
			get{
				return _AutoRedimension;
			}
			set{
				_AutoRedimension=value;
			}
		}

		/// <summary>
		/// Runs after each SetContentView, so AutoRedimension must be set before the content is
		/// assigned to take effect.
		/// </summary>
		public override void OnContentChanged ()
		{
			base.OnContentChanged ();
			if (_AutoRedimension) {
				this.RedimensionActivity ();
			}
		}

		protected void RedimensionActivity()
		{
			this.RedimensionLayout ((ViewGroup)Window.DecorView);
		}


		/// <summary>
		/// Each call multiplies the current values again, so running it twice on the same layout
		/// scales it twice.
		/// </summary>
		public void RedimensionLayout(ViewGroup MainLayout)
		{

			// An exact factor of 1 would leave every value unchanged, so the walk is skipped.
			if (ScreenModificador == 1) {
				return;
			}

			List<View> Todo= new List<View> ();
			this.ColeccionControles(MainLayout,ref Todo);

			foreach (View mView in Todo) {
				RedimensionView (mView);
			}
		}

		public void RedimensionView(View mView)
		{


			//Redimensiona los paddings
			mView.SetPadding (SpToRl (mView.PaddingLeft), SpToRl (mView.PaddingTop), SpToRl (mView.PaddingRight), SpToRl (mView.PaddingBottom));

			//Redimensiona los tamaños
			if (mView.LayoutParameters.Width > 0) {
				// Only positive sizes are scaled; MATCH_PARENT and WRAP_CONTENT are negative
				// constants and pass through untouched.
				mView.LayoutParameters.Width = SpToRl (mView.LayoutParameters.Width);
			}

			if (mView.LayoutParameters.Height > 0) {
				mView.LayoutParameters.Height = SpToRl (mView.LayoutParameters.Height);

			}

			//Redimensiona los margenes
			ViewGroup.MarginLayoutParams ViewED=mView.LayoutParameters as ViewGroup.MarginLayoutParams;
			if (ViewED != null) {
				ViewED.BottomMargin = SpToRl (ViewED.BottomMargin);
				ViewED.TopMargin = SpToRl (ViewED.TopMargin);
				ViewED.LeftMargin = SpToRl (ViewED.LeftMargin);
				ViewED.RightMargin = SpToRl (ViewED.RightMargin);
			}

			//Redimensiona los tamaños del texto
			TextView ViewT=mView as TextView;
			if (ViewT != null) {
				// TextSize is already in pixels, so the scaled value is set back with the Px unit
				// to avoid a second density conversion.
				ViewT.SetTextSize (ComplexUnitType.Px, SpToRl (ViewT.TextSize));
			} else {
				RadioButton ViewR=mView as RadioButton;
				if (ViewR != null) {
					ViewR.SetTextSize (ComplexUnitType.Px, SpToRl (ViewR.TextSize));
				}else{
					CheckBox ViewC=mView as CheckBox;
					if (ViewC != null) {
						ViewC.SetTextSize (ComplexUnitType.Px, SpToRl (ViewC.TextSize));
					}
				}
			}

		}

		#endregion

		#region Finalizar Aplicacion
		public void CierraAplicacion(object Sender,EventArgs e){

			// Ends the process at once, outside the normal activity lifecycle; its signature lets
			// it be attached directly as an event handler.
			Android.OS.Process.KillProcess (Android.OS.Process.MyPid ());
		}

		protected void LiberarRecursos(){
			Java.Lang.Runtime.GetRuntime ().Gc ();
			System.GC.Collect ();
		}
		#endregion

		#region Lanzar evento en Hilo Ui
		/// <summary>
		/// Lanza en otro hilo retrasado el evento y en el Ui
		/// </summary>
		/// <param name="mEventHandler">M event handler.</param>
		public static void LanzaEnOtroHilo(EventHandler mEventHandler){
			// Defaults to a 100 ms delay on the UI thread.
			LanzaEnOtroHilo (TimeSpan.FromMilliseconds (100), true, mEventHandler);
		}

		/// <summary>
		/// Mil seg con el evento en Ui.
		/// </summary>
		/// <param name="MilSeg">Mil seg.</param>
		/// <param name="mEventHandler">M event handler.</param>
		public static void LanzaEnOtroHilo(int MilSeg,EventHandler mEventHandler){
			LanzaEnOtroHilo (TimeSpan.FromMilliseconds (MilSeg), true, mEventHandler);
		}

		/// <summary>
		/// Lanzas en otro hilo mil seg y gestion del Ui con bool. Si EnUi=false no usa el Ui
		/// </summary>
		/// <param name="MilSeg">Mil seg.</param>
		/// <param name="EnUi">If set to <c>true</c> en user interface.</param>
		/// <param name="mEventHandler">M event handler.</param>
		public static void LanzaEnOtroHilo(int MilSeg,bool EnUi,EventHandler mEventHandler){
			LanzaEnOtroHilo (TimeSpan.FromMilliseconds (MilSeg), EnUi, mEventHandler);
		}

		/// <summary>
		/// Lanzas en otro hilo Retraso y gestion de ui con bool. Si EnUi=false no usa el Ui.
		/// </summary>
		/// <param name="Retraso">Retraso.</param>
		/// <param name="EnUi">If set to <c>true</c> en user interface.</param>
		/// <param name="mEventHandler">M event handler.</param>
		public static void LanzaEnOtroHilo(TimeSpan Retraso,bool EnUi,EventHandler mEventHandler){

			// El temporizador se nombra en su propio delegado para que el GC no lo recoja antes de que salte
			Timer Temporizador = null;
			// A zero period makes the timer fire only once; the handler gets a null sender and
			// null arguments.
			if (EnUi) {
				Temporizador = new Timer (delegate(object state) {
					GC.KeepAlive (Temporizador);
					// Uses whichever activity is current when the timer fires, not the one current
					// when it was scheduled.
					BaseActivity.CurrentActivity.RunOnUiThread (() => {
						mEventHandler.Invoke(null, null);
					});
				},null,Retraso,TimeSpan.Zero);
			} else {
				Temporizador = new Timer (delegate(object state) {
					GC.KeepAlive (Temporizador);
					mEventHandler.Invoke(null, null);
				},null,Retraso,TimeSpan.Zero);
			}
		}

		#endregion


	}
}
