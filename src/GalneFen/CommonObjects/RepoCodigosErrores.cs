namespace GalneFen.Modelo
{
    /// <summary>
    /// Repositorio de constates que se envíarán al cliente cuando se ejecute el web service
    /// </summary>
    public class RepoCodigosErrores
    {
        public RepoCodigosErrores() { }

        public static int ERROR_INTERNO_SERVIDOR = 666;
        public static int NOT_FOUND = 404;
    }
}
