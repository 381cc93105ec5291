using Modelo;
using System;
using System.Collections.Generic;

using System.ServiceModel;
using System.ServiceModel.Web;

using System.Net;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;


using EmailHelper;
using GalneFen.Datos;
using GalneFen.Negocios;
using System.Net.Mail;
using GalneFen.Modelo;


namespace GalneFen
{     
    /// <summary>
    /// Every operation is a JSON POST, including the ones that only read. Failures reach the client
    /// as WebFaultException carrying a DatosErrorWS body.
    /// </summary>
    [ServiceContract]
    public interface ILicenciaWS
    {
        /// <summary>
        /// Obtiene los datos de configuración para enviar correos de notificación a los usuarios
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST",  RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/Email")]
        ConfiguracionSMTP Email();

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/VerificaHID")]
        HID_Serie VerificaHID(HID_Serie hid);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "/Estados")]
        List<Estado> Estados();

        /// <summary>
        /// With Bare, the request body is the Cliente JSON itself, not an object wrapping it under
        /// the parameter name.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "/SetCliente")]
        void SetCliente(Cliente  cliente);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "/Activar")]
        Licencia Activar(HID_Serie HID);

        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, BodyStyle = WebMessageBodyStyle.Bare, UriTemplate = "/EnviarBitacora")]
        void EnviarBitacora(NotificacionPDF notificacionPDF);

    }


  
    /// <summary>
    /// Each call builds a new ADLicencia. Unexpected errors come back as 400 BadRequest with the
    /// exception message appended and the time taken from DateTime.Now.
    /// </summary>
    public class LicenciaWS : ILicenciaWS
    {
        /// <summary>
        /// Obtiene los datos para activar la licencia por internet 
        /// </summary>
        /// <returns>La licencia con la bandera Activa en true si se pudo activar, false en caso contrario</returns>
        public Licencia Activar(HID_Serie HID)
        {
            try
            {
                ADLicencia AD = new ADLicencia();
                // An unknown or already used code is not an error; it comes back with Activa
                // false.
                return AD.ActivarLicencia(HID);
            }
            catch (Exception ex)
            {
                DatosErrorWS error = new DatosErrorWS();

                error.CodigoError = RepoCodigosErrores.ERROR_INTERNO_SERVIDOR;
                error.FechaHora = DateTime.Now;
                error.MensajeUsuario = "Ocurrió un error no controlado en el web service\n" + ex.Message;

                throw new WebFaultException<DatosErrorWS>(error, System.Net.HttpStatusCode.BadRequest);
            }
        }

        /// <summary>
        /// Obtiene los datos de configuración del servidor SMTP para el envío de correos
        /// </summary>
        public ConfiguracionSMTP Email()
        {
            try
            {
                ADLicencia AD = new ADLicencia();
                return AD.GetConfiguracionSMTP();
            }
            catch (Exception ex)
            {
                DatosErrorWS error = new DatosErrorWS();

                error.CodigoError = RepoCodigosErrores.ERROR_INTERNO_SERVIDOR;
                error.FechaHora = DateTime.Now;
                error.MensajeUsuario = "Ocurrió un error no controlado en el web service\n" + ex.Message;

                throw new WebFaultException<DatosErrorWS>(error, System.Net.HttpStatusCode.BadRequest);
            }
        }


        /// <summary>
        /// Obtiene la lista de estados
        /// </summary>
        public List<Estado> Estados()
        {
            try
            {
                ADLicencia AD = new ADLicencia();
                return AD.GetEstados();
            }
            catch (Exception ex)
            {
                DatosErrorWS error = new DatosErrorWS();

                error.CodigoError = RepoCodigosErrores.ERROR_INTERNO_SERVIDOR;
                error.FechaHora = DateTime.Now;
                error.MensajeUsuario = "Ocurrió un error no controlado en el web service\n" + ex.Message;

                throw new WebFaultException<DatosErrorWS>(error, System.Net.HttpStatusCode.BadRequest);
            }
        }

        //Actualizado con peticion de Activar demo con el formualrio de activacion 

        /// <summary>
        /// Recupera los datos de los clientes que utilizan una versión free ya sea sin servidor o con uno y los guarda en la BD
        /// </summary>
        public void SetCliente(Cliente  cliente)
        {
            SetHIDDemo(cliente);            
        }

        /// <summary>
        /// Recupera los datos de los clientes que utilizan una versión free ya sea sin servidor o con uno y los guarda en la BD
        /// </summary>
        public void SetHIDDemo(Cliente cliente)
        {
            // Registration runs first. The notification email is sent only if registration
            // succeeded or failed with a duplicate key, so a repeated registration notifies the
            // interested users again.
            ADLicencia ADLicencia = new ADLicencia();

            try
            {
                ADLicencia.SetHID_Demo(cliente);
            }
            catch (Exception ex)
            {
                if (ex is SqlException)
                {
                    SqlException SQLex = ex as SqlException;
                    // 2627 is the SQL Server error for a primary key or unique constraint
                    // violation.
                    if (SQLex.Number == 2627)
                    {
                        //no hacemos nada porque el registro ya existía antes en la BD
                    }
                    else
                    {
                        DatosErrorWS error = new DatosErrorWS();

                        error.CodigoError = RepoCodigosErrores.ERROR_INTERNO_SERVIDOR;
                        error.FechaHora = DateTime.Now;
                        error.MensajeUsuario = "Ocurrió un error no controlado en el web service " + ex.Message;

                        throw new WebFaultException<DatosErrorWS>(error, System.Net.HttpStatusCode.BadRequest);
                    }

                }
                else
                {
                    DatosErrorWS error = new DatosErrorWS();

                    error.CodigoError = RepoCodigosErrores.ERROR_INTERNO_SERVIDOR;
                    error.FechaHora = DateTime.Now;
                    error.MensajeUsuario = "Ocurrió un error no controlado en el web service " + ex.Message;

                    throw new WebFaultException<DatosErrorWS>(error, System.Net.HttpStatusCode.BadRequest);
                }
            }

            //notificar a la admon de que hay un usuario nuevo y que posiblemente le interese nuestro producto.
            try
            {
                // Email failures never reach the caller. The registration is already saved, so
                // these failures are only appended to the log file.
                WS_BLL BLL = new WS_BLL();
                BLL.EnviarEmailNuevoUsuario(cliente);
            }
            catch (Exception ex)
            {
                try
                {
                    // hh is the 12-hour clock with no AM/PM, and the message follows the minutes
                    // with no separator.
                    File.AppendAllText(MetodosGenerales.EMAIL_NEW_CUSTOMER_LOG_PATH, DateTime.Now.ToString("dd-MM-yyyy hh:mm") + ex.Message
                                                    + Environment.NewLine + Environment.NewLine + ex.StackTrace + Environment.NewLine + Environment.NewLine);
                }
                catch (Exception)
                {
                    //no hacemos nada por que de cualquier manera de todos modos seguira no habiendo para donde escribir el error
                }

            }
           
        }
                
        /// <summary>
        /// Recupera los datos de la licencia asociada al HWID
        /// </summary>
        /// <returns>Los datos de la licencia; si el HWID no existe se responde con 404</returns>
        public HID_Serie VerificaHID(HID_Serie  hid)
        {
           
            // A null request body fails at hid.HID inside the try and comes back as 400, not 404.
            HID_Serie licencia = null;
            try
            {
                ADLicencia ADLicencia = new ADLicencia();
                 licencia = ADLicencia.GetHID(hid.HID);
            }
            catch (Exception ex)
            {
                DatosErrorWS error = new DatosErrorWS();

                error.CodigoError = RepoCodigosErrores.ERROR_INTERNO_SERVIDOR;
                error.FechaHora = DateTime.Now;
                error.MensajeUsuario = "Ocurrió un error no controlado en el web service " + ex.Message;

                throw new WebFaultException<DatosErrorWS>(error, System.Net.HttpStatusCode.BadRequest);
            }

            //aqui cachamos la bandera que resive el método en null y mandamos el 404
            if (licencia == null)
            {
                DatosErrorWS error = new DatosErrorWS();

                error.CodigoError = RepoCodigosErrores.NOT_FOUND;
                error.FechaHora = DateTime.Now;
                error.MensajeUsuario = "No existe ese HWID ";

                throw new WebFaultException<DatosErrorWS>(error, System.Net.HttpStatusCode.NotFound);
            }

            return licencia;            

        }

        public void EnviarEmail(Cliente  cliente)
        {
            
        }

        /// <summary>
        /// Envía el pdf de la bitácoraa los usuarios que están registrados en ese mismo serie
        /// </summary>
        public void EnviarBitacora(NotificacionPDF  notificacionPDF)
        {
            // Without a Serie nothing is sent and the call returns normally. The HWID must exist
            // and have FechaFin set. Otherwise the null from GetHID or FechaFinal.Value throws
            // outside any try and escapes without a DatosErrorWS body.
            if (notificacionPDF.Serie != null)
            {
                ADLicencia ADLicencia = new ADLicencia();

                //aqui vamos a validar que el cliente aún tenga los días suficientes para recibir el correo
                HID_Serie  licencia = ADLicencia.GetHID(notificacionPDF.Serie.HID );

                //para filtrar los correos de los clientes que no tienen activa su licencia pero que lo anden enviando
                int diasParaExpirar = Convert.ToInt32((licencia.FechaFinal.Value - licencia.FechaConsulta ).TotalDays);

                #region VALIDANDO PARA NO SEGUIR ENVIÁNDOLE EMAILS A CLIENTES INACTIVOS
                // diasParaExpirar is rounded to the nearest day, with halves going to even. For
                // example, 0.6 days left gives 1 and the mail is sent, 0.4 gives 0 and it is
                // skipped, and 2.5 gives 2. Both dates are Central time, so across a daylight
                // saving change the difference shifts by an hour.
                if (diasParaExpirar >= 1)
                {
                    WS_BLL BLL = new WS_BLL();

                    string rutaPDFServer = string.Empty;
                    string exePath = string.Empty;

                    try
                    {
                        // exePath only feeds the error message. If this line throws, the message
                        // carries an empty path.
                        exePath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                        // The decoded PDF stays in the server folder after sending.
                        rutaPDFServer = BLL.DecodificaPDF(notificacionPDF.PDF64, notificacionPDF.NombreArchivoPDF);
                    }
                    catch (Exception ex)
                    {
                        DatosErrorWS error = new DatosErrorWS();

                        error.CodigoError = RepoCodigosErrores.ERROR_INTERNO_SERVIDOR;
                        // These faults use UtcNow and 500, unlike the 400 with local time used
                        // elsewhere.
                        error.FechaHora = DateTime.UtcNow;
                        error.MensajeUsuario = "Ocurrió un error al preparar el PDF para enviar por correo electrónico. Contacte al proveedor\n" + ex.Message +"\n"+ exePath;

                        throw new WebFaultException<DatosErrorWS>(error, System.Net.HttpStatusCode.InternalServerError);
                    }

                    // Email() wraps its own failures as 400 BadRequest, so an SMTP lookup error
                    // leaves here as 400. A null configuration fails inside EnviarEmailPDF and
                    // comes back as 500.
                    ConfiguracionSMTP configuracionSMTP = Email();
               
                    try
                    {
                        // Failures for single recipients are swallowed inside EnviarEmailPDF. This
                        // catch only sees errors that stop the whole send, such as an unreadable
                        // template.
                        BLL.EnviarEmailPDF(configuracionSMTP, rutaPDFServer, notificacionPDF);

                    }
                    catch (Exception ex)
                    {
              
                        DatosErrorWS error = new DatosErrorWS();

                        error.CodigoError = RepoCodigosErrores.ERROR_INTERNO_SERVIDOR;
                        error.FechaHora = DateTime.UtcNow;
                        error.MensajeUsuario = "Ocurrió un error al intentar enviar el PDF  por correo electrónico. Contacte al proveedor";

                        throw new WebFaultException<DatosErrorWS>(error, System.Net.HttpStatusCode.InternalServerError);
                    } 
                }
                #endregion
           
            }

        }
    }
}
