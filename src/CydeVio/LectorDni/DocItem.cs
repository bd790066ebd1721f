namespace CydeVio.LectorDni
{
    /// <summary>
    /// Tipos de documento. Su valor es el tipo de documento que recibe el pc.
    /// </summary>
    public enum TipoDni
    {
        Dni = 1,
        Nie = 2,
        Pasaporte = 3,
        PermisoConducir = 4,
        Foto = 10,
        Documento = 11
    }

    /// <summary>
    /// Un documento que se puede capturar: su tipo, el nombre que se muestra, si tiene reverso y
    /// cómo se usa la cámara para él.
    /// </summary>
    public class DocItem
    {
        public TipoDni TipoDni { get; set; }
        public string Nombre { get; set; }
        public bool DosCaras { get; set; }
        public bool Flash { get; set; }
        public bool Apaisado { get; set; }
        public bool Zoonado { get; set; }

        /// <summary>
        /// Los documentos de cada TipoGrupoDoc: 0 documentos de identidad, 1 fotos, 2 documentos.
        /// nInfoDoc es el índice dentro del grupo.
        /// </summary>
        public static readonly DocItem[][] Grupos =
        {
            new DocItem[]
            {
                new DocItem { TipoDni = TipoDni.Dni, Nombre = "DNI", DosCaras = true, Apaisado = true, Zoonado = true },
                new DocItem { TipoDni = TipoDni.Nie, Nombre = "NIE", DosCaras = true, Apaisado = true, Zoonado = true },
                new DocItem { TipoDni = TipoDni.Pasaporte, Nombre = "Pasaporte", DosCaras = false, Apaisado = true, Zoonado = true },
                new DocItem { TipoDni = TipoDni.PermisoConducir, Nombre = "Permiso de conducir", DosCaras = true, Apaisado = true, Zoonado = true }
            },
            new DocItem[]
            {
                new DocItem { TipoDni = TipoDni.Foto, Nombre = "Foto", Flash = true }
            },
            new DocItem[]
            {
                new DocItem { TipoDni = TipoDni.Documento, Nombre = "Documento", Flash = true }
            }
        };
    }
}
