namespace Modelo
{
    /// <summary>
    /// Cliente que se registra para usar la versión demo, con el HWID de su equipo
    /// </summary>
    public class Cliente
    {
        public string RFC { get; set; }
        public string RazonSocial { get; set; }
        public string Calle { get; set; }
        public int? NoInt { get; set; }
        public int? NoExt { get; set; }
        public string Colonia { get; set; }
        public string Telefono { get; set; }
        public string CodigoPostal { get; set; }
        //IDEstado del catálogo de estados
        public int Estado { get; set; }
        public string Email { get; set; }
        public string NombreContacto { get; set; }
        public HID_Serie HID_Serie { get; set; }
    }
}
