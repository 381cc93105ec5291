using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GalneFen.Tests
{
    /// <summary>
    /// Servidor SMTP mínimo en 127.0.0.1 que acepta todo y guarda cada correo que recibe
    /// </summary>
    public class ServidorSmtp
    {
        private TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
        private List<string> correos = new List<string>();

        public ServidorSmtp()
        {
            escucha.Start();
            // The accept loop never ends, so it runs on a background thread that does not keep the
            // test process alive.
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient cliente = escucha.AcceptTcpClient();
                    // Each connection is handled on the pool, so a slow client does not block
                    // accepting the next one.
                    ThreadPool.QueueUserWorkItem(estado => Atender(cliente));
                }
            }) { IsBackground = true }.Start();
        }

        public int Puerto
        {
            get { return ((IPEndPoint)escucha.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Los correos recibidos para el destinatario
        /// </summary>
        public List<string> CorreosPara(string email)
        {
            // The lock is needed because Atender adds mails from pool threads. Only a header line
            // of exactly "To: " plus the address counts.
            lock (correos)
                return correos.Where(c => c.Contains("To: " + email + "\r\n")).ToList();
        }

        /// <summary>
        /// Las partes en base64 del correo (el cuerpo y los adjuntos), decodificadas
        /// </summary>
        public static List<byte[]> Partes(string correo)
        {
            // Each run of lines made only of base64 characters is one part, in order. Header lines
            // never match because they contain ':' and spaces.
            return Regex.Matches(correo, @"(?m)^([A-Za-z0-9+/=]+\r\n)+").Cast<Match>().Select(m => System.Convert.FromBase64String(m.Value)).ToList();
        }

        private void Atender(TcpClient cliente)
        {
            using (cliente)
            {
                StreamReader lector = new StreamReader(cliente.GetStream());
                StreamWriter escritor = new StreamWriter(cliente.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                escritor.WriteLine("220 pruebas");
                // Every command except DATA and QUIT gets 250 with no checks. QUIT ends the
                // session.
                for (string linea; (linea = lector.ReadLine()) != null && !linea.StartsWith("QUIT"); )
                {
                    if (linea.StartsWith("DATA"))
                    {
                        escritor.WriteLine("354 termine con .");
                        StringBuilder correo = new StringBuilder();
                        // A line holding only "." ends the message. The other lines are kept as
                        // sent, with CRLF restored.
                        while ((linea = lector.ReadLine()) != ".")
                            correo.Append(linea).Append("\r\n");
                        lock (correos)
                            correos.Add(correo.ToString());
                    }
                    escritor.WriteLine("250 OK");
                }
                escritor.WriteLine("221 adios");
            }
        }
    }
}
