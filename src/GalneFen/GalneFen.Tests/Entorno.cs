using Stubs.SqlServer;
using System.Data.SqlClient;
using System.IO;

namespace GalneFen.Tests
{
    /// <summary>
    /// Lo que el servicio usa fuera de sí: el sustituto de SQL Server con schema.sql y las filas de las pruebas, un servidor SMTP
    /// y las rutas de MetodosGenerales en la carpeta de las pruebas
    /// </summary>
    public static class Entorno
    {
        public static ServidorSmtp Smtp { get; private set; }

        /// <summary>
        /// Inicia todo la primera vez que se llama
        /// </summary>
        public static void Preparar()
        {
            // Smtp doubles as the prepared flag, so every test class can call this from its
            // constructor and the rows below are inserted only once per run.
            if (Smtp != null)
                return;
            string carpeta = Path.GetDirectoryName(typeof(Entorno).Assembly.Location);
            int puerto = Servicio.PuertoLibre();
            ServidorSql.Iniciar(puerto, new[] { Path.Combine(carpeta, "Datos", "schema.sql") });

            MetodosGenerales.CADENA_CONEXION = "Data Source=127.0.0.1," + puerto + ";User Id=sa;Password=sa";
            //los PDF y la bitácora de correos de cada corrida, en una carpeta nueva
            string logs = Path.Combine(carpeta, "Logs");
            // Deleting Logs first means the new-customer log starts empty on each run.
            if (Directory.Exists(logs))
                Directory.Delete(logs, true);
            MetodosGenerales.SERVER_FOLDER_PDF_PATH = Directory.CreateDirectory(logs).FullName;
            MetodosGenerales.EMAIL_NEW_CUSTOMER_LOG_PATH = Path.Combine(logs, "logNewCustomer.txt");
            MetodosGenerales.EMAIL_PDF_TEMPLATE_PATH = Path.Combine(carpeta, "Template", "logTemplate.html");
            MetodosGenerales.EMAIL_NEW_CUSTOMER_TEMPLATE_PATH = Path.Combine(carpeta, "Template", "templateNewUser.html");

            Smtp = new ServidorSmtp();
            // This row comes first in ConfiguracionSMTP and points at the local SMTP server. The
            // Email test expects it back, not the second row.
            string smtp = "('127.0.0.1', 'usuario', 'secreto', " + Smtp.Puerto + ", 0, 'respalda@ejemplo.mx', 'ELDAVAN Respalda', 1)";
            Ejecutar("INSERT INTO ConfiguracionSMTP VALUES " + smtp + ", ('otro.ejemplo.mx', 'otro', 'otro', 25, 1, 'otro@ejemplo.mx', 'Otro', 0)");
            Ejecutar("INSERT INTO ConfiguracionSMTP_ALICE VALUES " + smtp);
            // Each new-customer mail is expected at both of these addresses.
            Ejecutar("INSERT INTO cInteresadosClientesNuevos VALUES ('ventas@ejemplo.mx', 'Ventas'), ('direccion@ejemplo.mx', 'Dirección')");
        }

        public static void Ejecutar(string sql)
        {
            using (SqlConnection conexion = new SqlConnection(MetodosGenerales.CADENA_CONEXION))
            {
                conexion.Open();
                new SqlCommand(sql, conexion).ExecuteNonQuery();
            }
        }
    }
}
