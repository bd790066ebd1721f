/*
 * Persists int, string and bool values in the app's default shared preferences, and reads and
 * writes whole files in isolated storage. Each preference write opens an editor, applies one
 * change and commits it, so every call is saved on its own. All members lock on the instance. That
 * lock is reentrant, so DeleteFile can call FileExists, and WriteStream can call DeleteFile, while
 * already holding it.
 */
using System.IO.IsolatedStorage;
using Android.Content;
using Android.Preferences;
using System.IO;
using INativeWrapper;

namespace CydeVio
{
	public class AndroidStorage : INucleoStorage
	{
		private ISharedPreferences preferenceManager {get;set;} 

		/// <summary>
		/// When no activity has been created yet, preferenceManager stays null, so in that case the
		/// key/value methods need the Context constructor instead.
		/// </summary>
		public AndroidStorage(){
			if (BaseActivity.CurrentActivity != null) {
				preferenceManager = PreferenceManager.GetDefaultSharedPreferences (BaseActivity.CurrentActivity.ApplicationContext);
			}
		}

		public AndroidStorage(Context context){
			preferenceManager = PreferenceManager.GetDefaultSharedPreferences (context);
		}

		public void Remove(string Clave){
			lock (this) {
				ISharedPreferencesEditor editor = preferenceManager.Edit ();	
				editor.Remove (Clave);
				editor.Commit ();
			}
		}

		public void Write(string Clave, int Valor){
			lock (this) {
				ISharedPreferencesEditor editor = preferenceManager.Edit ();	
				editor.PutInt (Clave, Valor);
				editor.Commit ();
			}
		}

		public int Read(string Clave, int Defecto){
			lock (this) {
				return preferenceManager.GetInt (Clave, Defecto);
			}
		}

		public void Write(string Clave, string Valor){
			lock (this) {
				ISharedPreferencesEditor editor = preferenceManager.Edit ();	
				editor.PutString (Clave, Valor);
				editor.Commit ();
			}
		}

		public string Read(string Clave, string Defecto){
			lock (this) {
				return preferenceManager.GetString (Clave, Defecto);
			}
		}

		public void Write(string Clave, bool Valor){
			lock (this) {
				ISharedPreferencesEditor editor = preferenceManager.Edit ();	
				editor.PutBoolean (Clave, Valor);
				editor.Commit ();
			}
		}

		public bool Read(string Clave, bool Defecto){
			lock (this) {
				return preferenceManager.GetBoolean (Clave, Defecto);
			}
		}

		/// <summary>
		/// Removes any existing file first, then creates a new one; the caller owns the returned
		/// stream and must dispose it.
		/// </summary>
		public Stream WriteStream(string Fichero){
			lock (this) {
				DeleteFile (Fichero);
				return new IsolatedStorageFileStream (Fichero, FileMode.Create);
			}
		}

		public Stream ReadStream(string Fichero){
			lock (this) {
				return new IsolatedStorageFileStream (Fichero, FileMode.Open);
			}
		}

		public bool FileExists(string Fichero){
			lock (this) {
				bool devolver = false;
				using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication ()) {
					devolver = isolatedStorage.FileExists (Fichero);
				}
				return devolver;
			}
		}

		/// <summary>
		/// Returns whether the file existed and so was deleted; a missing file gives false without
		/// raising an error.
		/// </summary>
		public bool DeleteFile(string Fichero){
			lock (this) {
				bool devolver = FileExists (Fichero);
				if (devolver) {
					using (var isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication ()) {
						isolatedStorage.DeleteFile (Fichero);
					}
				}
				return devolver;
			}
		}

	}
}
