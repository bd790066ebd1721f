using System.IO;

namespace INativeWrapper
{
	/// <summary>
	/// Almacén de valores y ficheros de la app en el dispositivo.
	/// </summary>
	public interface INucleoStorage
	{
		void Remove(string Clave);
		void Write(string Clave, int Valor);
		int Read(string Clave, int Defecto);
		void Write(string Clave, string Valor);
		string Read(string Clave, string Defecto);
		void Write(string Clave, bool Valor);
		bool Read(string Clave, bool Defecto);
		Stream WriteStream(string Fichero);
		Stream ReadStream(string Fichero);
		bool FileExists(string Fichero);
		bool DeleteFile(string Fichero);
	}
}
