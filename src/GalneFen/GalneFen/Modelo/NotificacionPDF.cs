using System;
using System.Collections.Generic;

namespace Modelo
{
    /// <summary>
    /// Bitácora de respaldos en PDF que el servidor del cliente envía para notificar a sus destinatarios
    /// </summary>
    public class NotificacionPDF
    {
        public HID_Serie Serie { get; set; }
        public string PDF64 { get; set; }
        public string NombreArchivoPDF { get; set; }
        public string NombreServidorCompac { get; set; }
        public DateTime FechaHoraServidorCliente { get; set; }
        public List<Destinatario> ListadoDestinatarios { get; set; }
    }
}
