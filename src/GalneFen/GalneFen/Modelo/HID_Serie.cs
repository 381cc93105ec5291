using System;

namespace Modelo
{
    /// <summary>
    /// Licencia asociada a un HWID: su serie, su tipo y su vigencia
    /// </summary>
    public class HID_Serie
    {
        public string HID { get; set; }
        public string Serie { get; set; }
        public string RFC { get; set; }
        public int TipoLicencia { get; set; }
        public DateTime FechaInicio { get; set; }
        public DateTime? FechaFinal { get; set; }
        public DateTime FechaConsulta { get; set; }
    }
}
