using Stubs;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.ServiceModel.Web;
using System.Threading;

namespace GalneFen
{
    /// <summary>
    /// Inicio de LicenciaWS como servicio REST autohospedado
    /// </summary>
    public class Programa
    {
        public static void Main(string[] args)
        {
            // Relative paths in the configuration resolve against the executable's folder, even
            // when the program is started from another directory.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            //los valores de appSettings reemplazan a los campos de MetodosGenerales que tienen el mismo nombre
            foreach (string llave in ConfigurationManager.AppSettings.AllKeys)
            {
                // Only public static fields with exactly the key's name are set, and the value is
                // a string. Keys with no such field, like DireccionBase, are skipped.
                FieldInfo campo = typeof(MetodosGenerales).GetField(llave);
                if (campo != null)
                    campo.SetValue(null, ConfigurationManager.AppSettings[llave]);
            }
            // Succeeds even if the folder already exists.
            Directory.CreateDirectory(MetodosGenerales.SERVER_FOLDER_PDF_PATH);

            Uri direccionBase = new Uri(ConfigurationManager.AppSettings["DireccionBase"]);
            AbrirHost(direccionBase);
            Console.WriteLine("LicenciaWS escuchando en " + direccionBase);
            // The host serves on its own threads, so this only keeps the process alive.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Abre el host REST de LicenciaWS en la dirección base, con las fallas respondidas en JSON
        /// </summary>
        public static WebServiceHost AbrirHost(Uri direccionBase)
        {
            WebServiceHost host = new WebServiceHost(typeof(LicenciaWS), direccionBase);
            host.Description.Behaviors.Add(new ManejadorFallasWeb());
            host.Open();
            return host;
        }
    }
}
