namespace Modelo
{
    /// <summary>
    /// Estado de la república del catálogo cEstados
    /// </summary>
    public class Estado
    {
        public int IDEstado { get; set; }
        public string NombreEstado { get; set; }
    }
}
