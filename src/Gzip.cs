/*
 * Compresses strings and serialized objects with GZip and restores them. Objects go through
 * BinaryFormatter, and both deserializing paths use a binder that only resolves types from this
 * assembly. ZipObject pairs with UnzipObject, SerielizeObject with DesserielizeObject, and Zip
 * with Unzip over UTF-8 text. Large results trigger a full garbage collection after the work.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

public class Gzip
{
	/// <summary>
	/// Compressed size above which ZipObject forces a collection: 10485760 bytes is 10 MiB.
	/// </summary>
	private const long ByteLiberarRecursos = 10485760;

	/// <summary>
	/// Al leer solo se crean las clases de este ensamblado (los paquetes de la pasarela); las cadenas,
	/// los byte[] y los números dentro de un paquete no pasan por aquí. Cualquier otro tipo se rechaza.
	/// </summary>
	private class TiposPasarela : SerializationBinder
	{
		public override Type BindToType(string assemblyName, string typeName)
		{
			Assembly Propio = typeof(Gzip).Assembly;
			// Resolves the type only when the simple assembly name matches this one; a null here
			// leads to the rejection below.
			Type Tipo = new AssemblyName(assemblyName).Name == Propio.GetName().Name ? Propio.GetType(typeName) : null;
			if (Tipo == null) {
				throw new SerializationException("Tipo no permitido: " + typeName);
			}
			return Tipo;
		}
	}

	public static byte[] Zip(string str)
	{
		using (var inMS = new MemoryStream(Encoding.UTF8.GetBytes(str)))
		using (var outMS = new MemoryStream())
		{
			// The GZip stream must be disposed before ToArray so its final block and footer are
			// written to outMS.
			using (var gzs = new GZipStream(outMS, CompressionMode.Compress))
			{
				inMS.CopyTo(gzs);
			}
			return outMS.ToArray();
		}
	}

	public static byte[] SerielizeObject(object Objeto){
		if (Objeto == null) {
			return null;
		}
		byte[] Bytes = null;
		using (MemoryStream outStream = new MemoryStream ()) {
			new BinaryFormatter ().Serialize (outStream, Objeto);
			outStream.Flush ();
			Bytes = outStream.ToArray ();
		}
		return Bytes;
	}

	public static object DesserielizeObject(byte[] Data){
		object Resultado = null;
		if (Data == null) {
			return null;
		}
		using (var inMS = new MemoryStream(Data))
		{
			Resultado = new BinaryFormatter() { Binder = new TiposPasarela () }.Deserialize(inMS);
		}
		return Resultado;
	}

	public static byte[] ZipObject(object Objeto)
	{
		byte[] Bytes = null;
		if (Objeto == null) {
			return null;
		}
		using (var outMS = new MemoryStream())
		{
			BinaryFormatter FB = new BinaryFormatter ();
			FB.Serialize (outMS, Objeto);
			outMS.Flush ();
			using (var inMS = new MemoryStream(outMS.ToArray()))
			{
				using(var outMS2 = new MemoryStream())
				{
					using (var gzs = new GZipStream(outMS2, CompressionMode.Compress))
					{
						inMS.CopyTo(gzs);
					}
					Bytes = outMS2.ToArray();
				}
			}
		}
		if (Bytes.Length > ByteLiberarRecursos) {
			GC.Collect ();
		}
		return Bytes;
	}

	/// <summary>
	/// A null array throws from the MemoryStream constructor, unlike the object methods, which
	/// return null.
	/// </summary>
	public static string Unzip(byte[] bytes)
	{
		using (var inMS = new MemoryStream(bytes))
		using (var outMS = new MemoryStream())
		using (var gzs = new GZipStream(inMS, CompressionMode.Decompress))
		{
			gzs.Flush();
			gzs.CopyTo(outMS);
			return Encoding.UTF8.GetString(outMS.ToArray());
		}
	}

	public static object UnzipObject(byte[] bytes)
	{
		object Resultado = null;
		const long Mb100 = 104857600;
		bool RecursoUnzip = false;
		if (bytes == null) {
			return null;
		}
		using (var inMS = new MemoryStream(bytes))
		using (var outMS = new MemoryStream())
		using (var gzs = new GZipStream(inMS, CompressionMode.Decompress))
		{
			gzs.Flush();
			gzs.CopyTo(outMS);
			BinaryFormatter FB = new BinaryFormatter() { Binder = new TiposPasarela () };
			// CopyTo leaves outMS at its end, so it is rewound before deserializing.
			outMS.Position = 0;
			Resultado = FB.Deserialize(outMS);
			// The decompressed size, not the compressed input, decides the collection: above
			// 104857600 bytes (100 MiB).
			RecursoUnzip = outMS.Length > Mb100;
		}
		if (RecursoUnzip) {
			GC.Collect ();
		}
		return Resultado;
	}

}
