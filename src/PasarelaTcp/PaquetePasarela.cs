using System;

namespace PasarelaTcp
{
    /// <summary>
    /// Una orden para el programa del pc: Cmd con su Objeto, la Maquina a la que va y la versión de
    /// la app que la envía.
    /// </summary>
    [Serializable]
    public class PaquetePasarela
    {
        public PaquetePasarela(string Cmd, object Objeto)
        {
            this.Cmd = Cmd;
            this.Objeto = Objeto;
        }

        public string Cmd { get; set; }
        public object Objeto { get; set; }
        public string Maquina { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// El alta de un documento de identidad: su tipo y las fotos en JPEG de sus caras.
    /// </summary>
    [Serializable]
    public class PasarelaAltaDoc
    {
        public int TipoDoc { get; set; }
        public byte[] Foto1 { get; set; }
        public byte[] Foto2 { get; set; }
    }
}
