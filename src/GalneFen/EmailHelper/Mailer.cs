/*
 * Sends HTML mail through one SmtpClient, which is built once from the server, port, SSL flag and
 * credentials. Each SendHTMLEmail call reuses that client and the fixed sender, and builds and
 * disposes a fresh message.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;

namespace EmailHelper
{
    /// <summary>
    /// Envía correos en HTML por medio de un servidor SMTP
    /// </summary>
    public class Mailer
    {
        private SmtpClient clienteSMTP;
        private MailAddress remitente;

        public Mailer(string servidorSMTP, string nombreUsuario, string contrasenia, int puerto, bool utilizaSSL, string direccionDesde, string nombreAMostrar)
        {
            clienteSMTP = new SmtpClient(servidorSMTP, puerto)
            {
                EnableSsl = utilizaSSL,
                Credentials = new NetworkCredential(nombreUsuario, contrasenia)
            };
            // The sender is parsed once here, so a malformed address fails in the constructor
            // rather than on each send.
            remitente = new MailAddress(direccionDesde, nombreAMostrar);
        }

        /// <summary>
        /// Envía un correo en HTML a los destinatarios, con los archivos adjuntos si los hay
        /// </summary>
        public void SendHTMLEmail(string asunto, string cuerpoHTML, List<string> destinatarios, List<FileInfo> adjuntos = null)
        {
            // Disposing the message also releases the attachment files that are opened below.
            using (MailMessage mensaje = new MailMessage())
            {
                mensaje.From = remitente;
                mensaje.Subject = asunto;
                mensaje.Body = cuerpoHTML;
                mensaje.IsBodyHtml = true;

                // destinatarios must not be null, and a malformed address throws before anything
                // is sent.
                foreach (string destinatario in destinatarios)
                    mensaje.To.Add(destinatario);

                if (adjuntos != null)
                {
                    foreach (FileInfo adjunto in adjuntos)
                        mensaje.Attachments.Add(new Attachment(adjunto.FullName));
                }

                // Send blocks until the server answers, and SMTP failures reach the caller as
                // exceptions.
                clienteSMTP.Send(mensaje);
            }
        }
    }
}
