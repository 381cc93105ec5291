using Modelo;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.Text;

namespace GalneFen.Tests
{
    /// <summary>
    /// LicenciaWS hospedado como lo hospeda el inicio, en un puerto libre de 127.0.0.1
    /// </summary>
    public class Servicio : IDisposable
    {
        private System.ServiceModel.Web.WebServiceHost host;
        private string direccionBase;

        public Servicio()
        {
            // Each instance gets its own port, so classes that host their own service do not
            // collide.
            direccionBase = "http://127.0.0.1:" + PuertoLibre() + "/";
            host = Programa.AbrirHost(new Uri(direccionBase));
        }

        public static int PuertoLibre()
        {
            // Port 0 lets the OS choose. The listener is stopped so the host can bind that port.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        /// <summary>
        /// Hace el POST con el JSON a la operación y regresa el código HTTP y el cuerpo de la respuesta
        /// </summary>
        public int Post(string operacion, string json, out string respuesta)
        {
            HttpWebRequest peticion = (HttpWebRequest)WebRequest.Create(direccionBase + operacion);
            peticion.Method = "POST";
            peticion.ContentType = "application/json";
            byte[] cuerpo = Encoding.UTF8.GetBytes(json);
            using (Stream flujo = peticion.GetRequestStream())
                flujo.Write(cuerpo, 0, cuerpo.Length);

            HttpWebResponse contestacion;
            try
            {
                contestacion = (HttpWebResponse)peticion.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                contestacion = (HttpWebResponse)ex.Response;
            }
            using (contestacion)
            using (StreamReader lector = new StreamReader(contestacion.GetResponseStream()))
            {
                respuesta = lector.ReadToEnd();
                return (int)contestacion.StatusCode;
            }
        }

        public HID_Serie VerificaHID(string hwid)
        {
            string respuesta;
            Xunit.Assert.Equal(200, Post("VerificaHID", "{\"HID\":\"" + hwid + "\"}", out respuesta));
            return Leer<HID_Serie>(respuesta);
        }

        public static T Leer<T>(string json)
        {
            // DataContractJsonSerializer reads dates in the \/Date(ms)\/ form that the service
            // writes.
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(json)));
        }

        public void Dispose()
        {
            // Closing the host frees its port.
            host.Close();
        }
    }
}
