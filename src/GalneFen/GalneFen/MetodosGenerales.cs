namespace GalneFen
{
    public class MetodosGenerales
    {
        public MetodosGenerales() { }

        public static string SERIE_DEMO = "84F02FE4-C7BF-4A49-9E6A-5CB679B779AF";

        public static string CADENA_CONEXION = "Data Source=203.0.113.10;Initial Catalog=respaldo_crm;User Id=<usuario>;Password=<password>;";

        //para guardar el log con los pdfs de las bitácoras antes de enviar el correo
        public static string SERVER_FOLDER_PDF_PATH = @"e:\HostingSpaces\hostuser\ELDAVANRespaldaLogs\Logs";


        //Template que se necesita para mandar el correo de bitácora 
        public static string EMAIL_PDF_TEMPLATE_PATH = @"e:\HostingSpaces\hostuser\ELDAVANRespaldaLogs\Template\logTemplate.html";

        //Template que se necesita para mandar el correo de notificación a la administración la alta de usuarios para descargar la versión demo
        public static string EMAIL_NEW_CUSTOMER_TEMPLATE_PATH = @"e:\HostingSpaces\hostuser\ELDAVANRespaldaLogs\Template\templateNewUser.html";

        //Archivo TXT para validar que el correo a los clientes esté funcionando
        public static string EMAIL_NEW_CUSTOMER_LOG_PATH = @"e:\HostingSpaces\hostuser\ELDAVANRespaldaLogs\Template\logNewCustomer.txt";
    }
}
