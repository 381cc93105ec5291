namespace Modelo
{
    /// <summary>
    /// Persona que recibe por correo la bitácora de respaldos
    /// </summary>
    public class Destinatario
    {
        public string NombreCompleto { get; set; }
        /// <summary>
        /// Each address gets a separate mail whose To line holds this value alone.
        /// </summary>
        public string Email { get; set; }
    }
}
