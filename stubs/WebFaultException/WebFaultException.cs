// Sustituto (stub) de System.ServiceModel.Web.WebFaultException<T> de .NET Framework,
// que el System.ServiceModel.Web de Mono no tiene. ManejadorFallasWeb lo responde como lo hace WCF.
using System.Net;

namespace System.ServiceModel.Web
{
    /// <summary>
    /// Falla de una operación REST que se responde con el código HTTP indicado y el detalle como cuerpo
    /// </summary>
    public class WebFaultException<T> : FaultException<T>
    {
        public WebFaultException(T detail, HttpStatusCode statusCode) : base(detail)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
    }
}
