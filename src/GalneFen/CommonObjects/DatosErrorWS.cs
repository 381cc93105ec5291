using System;

namespace GalneFen.Modelo
{
    /// <summary>
    /// Detalle del error que el web service envía al cliente cuando una operación falla
    /// </summary>
    public class DatosErrorWS
    {
        public int CodigoError { get; set; }
        public DateTime FechaHora { get; set; }
        public string MensajeUsuario { get; set; }
    }
}
