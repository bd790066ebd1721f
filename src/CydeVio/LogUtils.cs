/*
 * Appends timestamped lines to log.txt in the app's external files directory. The constructor
 * creates the file with a header line only if it is missing, and each Log call adds one line after
 * it.
 */
using System;
using System.IO;
using Android.Content;

namespace CydeVio
{
    public class LogUtils
    {
        private readonly string logFilePath;

        public LogUtils()
        {
            // Obtener la ruta del almacenamiento externo
            string sdCardRoot = Android.App.Application.Context.GetExternalFilesDir("").AbsolutePath;
            logFilePath = Path.Combine(sdCardRoot, "log.txt");

            // Verificar si el archivo existe
            if (!File.Exists(logFilePath))
            {
                using (StreamWriter sw = new StreamWriter(logFilePath, true))
                {
                    sw.WriteLine("Inicio de registro: " + DateTime.Now.ToString());
                }
            }
        }

        public void Log(string message)
        {
            // Each call opens the file in append mode and closes it again, so the line is on disk
            // when Log returns.
            using (StreamWriter sw = new StreamWriter(logFilePath, true))
            {
                sw.WriteLine(DateTime.Now.ToString() + " : " + message);
            }
        }
    }
}
