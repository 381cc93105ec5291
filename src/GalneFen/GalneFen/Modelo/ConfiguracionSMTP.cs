namespace Modelo
{
    /// <summary>
    /// Datos del servidor SMTP con los que se envían los correos de notificación
    /// </summary>
    public class ConfiguracionSMTP
    {
        public string DireccionServidorSMTP { get; set; }
        public string NombreUsuario { get; set; }
        public string Contrasenia { get; set; }
        public int Puerto { get; set; }
        public bool UtilizaSSL { get; set; }
        public string DireccionDesde { get; set; }
        public string NombreAMostrar { get; set; }
        public bool EsValorSistema { get; set; }
    }
}
