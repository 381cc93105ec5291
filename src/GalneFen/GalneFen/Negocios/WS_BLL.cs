/*
 * Handles the file and mail steps of the service. DecodificaPDF writes an uploaded base64 PDF into
 * the server log folder and returns its path. EnviarBitacora passes that path, with an SMTP
 * configuration, to EnviarEmailPDF, which sends one HTML mail per recipient.
 * EnviarEmailNuevoUsuario loads its own SMTP account and recipient list through ADLicencia and
 * mails each recipient about a newly registered demo customer.
 */
using GalneFen.Datos;
using GalneFen.Modelo;
using EmailHelper;
using Modelo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace GalneFen.Negocios
{
    public class WS_BLL
    {
        #region Metodos públicos
        /// <summary>
        /// Recibe el pdf el formato base64 que se envía dende Compac y lo pasa a su formato normal
        /// </summary>
        public string DecodificaPDF(string base64PDF, string nombreArchivo)
        {
            // Malformed base64 throws FormatException before anything is written.
            byte[] bytePDF = Convert.FromBase64String(base64PDF);
            // Path.GetFileName keeps only the last segment of the supplied name, so the file
            // always lands directly in SERVER_FOLDER_PDF_PATH. For example, "x\bitacora.pdf" is
            // written as "bitacora.pdf".
            string rutaCompleta = Path.Combine(MetodosGenerales.SERVER_FOLDER_PDF_PATH, Path.GetFileName(nombreArchivo));

            // Overwrites any existing file with the same name.
            File.WriteAllBytes(rutaCompleta, bytePDF);

            return rutaCompleta;
        }

        /// <summary>
        /// Función que envía el email de notificacion
        /// </summary>
        public void EnviarEmailPDF(ConfiguracionSMTP configuracionSMTP, string rutaPDFServer, NotificacionPDF notificacionPDF)
        {
            Mailer mailer = new Mailer( configuracionSMTP.DireccionServidorSMTP,
                                        configuracionSMTP.NombreUsuario,
                                        configuracionSMTP.Contrasenia,
                                        configuracionSMTP.Puerto,
                                        configuracionSMTP.UtilizaSSL,
                                        configuracionSMTP.DireccionDesde,
                                        configuracionSMTP.NombreAMostrar);

            List<FileInfo> listadoAdjuntos = new List<FileInfo>();

            FileInfo fileInfo = new FileInfo(rutaPDFServer);
            // Every recipient gets this same single attachment.
            listadoAdjuntos.Add(fileInfo);

            foreach (Destinatario d in notificacionPDF.ListadoDestinatarios)
            {
                // The template is reread for each recipient and filled with {0} the recipient's
                // name, {1} the server name and {2} the day-month-year date. Literal braces in the
                // HTML must be doubled, or string.Format throws outside the try and ends the loop.
                string cuerpo = string.Format(File.ReadAllText(MetodosGenerales.EMAIL_PDF_TEMPLATE_PATH),
                                                                                     d.NombreCompleto,
                                                                                     notificacionPDF.NombreServidorCompac,
                                                                                     notificacionPDF.FechaHoraServidorCliente.ToString("dd-MM-yyyy"));
                try
                {
                    // In this format, "/" is the current culture's date separator, while the "-"
                    // in the body's format is literal.
                    mailer.SendHTMLEmail("Bitácora de respaldos del " + notificacionPDF.FechaHoraServidorCliente.ToString("dd/MM/yyyy"),
                                                                                        cuerpo,
                                                                                        new List<string>() { d.Email },
                                                                                        listadoAdjuntos);

                }
                catch (Exception ex)
                {
                    // A failed send is skipped so the remaining recipients are still tried, and
                    // the caller gets no sign of the failure.
                    continue;
                }
            }
        }
        #endregion


        #region Método que se ejecuta apenas se da de alta un nuevo cliente que quiere descargar la versión demo
        /// <summary>
        /// Envía un email a los usuarios que le interesan estar notificados cuando se da de alta un nuevo cliente para que prueben ELDAVAN Respalda v2
        /// </summary>
        /// <param name="cliente"></param>
        public void EnviarEmailNuevoUsuario(Cliente cliente)
        {
            ADLicencia AD = new ADLicencia();

            // A null configuration makes the Mailer construction throw. SetHIDDemo catches that
            // and appends it to the new-customer log.
            ConfiguracionSMTP  configuracion = AD.GetConfiguracionSMTP_Alice ();
            List<InteresadosClientesNuevos> listadoInteresados = AD.GetInteresadosClientesNuevos();
        
            Mailer mailer = new Mailer( configuracion.DireccionServidorSMTP,
                                        configuracion.NombreUsuario,
                                        configuracion.Contrasenia,
                                        configuracion.Puerto,
                                        configuracion.UtilizaSSL,
                                        configuracion.DireccionDesde,
                                        configuracion.NombreAMostrar);

            foreach (InteresadosClientesNuevos d in listadoInteresados )
            {
                // Placeholders {0} to {6} take the recipient's name, then the customer's contact,
                // email, RFC, state, postal code and hardware ID, so cliente.HID_Serie must be
                // set.
                string cuerpo = string.Format(File.ReadAllText(MetodosGenerales.EMAIL_NEW_CUSTOMER_TEMPLATE_PATH),
                                                                                     d.NombreCompleto,
                                                                                     cliente.NombreContacto,
                                                                                     cliente.Email,
                                                                                     cliente.RFC,
                                                                                     cliente.Estado,
                                                                                     cliente.CodigoPostal,
                                                                                     cliente.HID_Serie.HID);

                // There is no per-recipient catch here, so one failed send stops the rest. "hh" is
                // a 12-hour clock with no AM/PM marker.
                mailer.SendHTMLEmail("Activacion de demo ELDAVAN Respalda " + DateTime.Now.ToString("dd-MM-yyyy hh:mm"),
                                                                                    cuerpo,
                                                                                    new List<string>() { d.Email });
            }
        }
        #endregion
    }
}
