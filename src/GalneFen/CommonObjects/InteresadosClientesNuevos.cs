namespace GalneFen.Modelo
{
    //este objeto se utiliza para notificar a los clientes que están interesados en saber cuando hay un nuevo cliente que están
    //quiere descargar la versión demo de eldavan respalda
    public class InteresadosClientesNuevos
    {
        public string Email { get; set; }
        public string NombreCompleto { get; set; }
    }
}
