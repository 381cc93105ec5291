using System;

namespace Modelo
{
    /// <summary>
    /// Resultado de activar una licencia por internet
    /// </summary>
    public class Licencia
    {
        public bool Activa { get; set; }
        public DateTime FechaActivacion { get; set; }
    }
}
