// Parte del sustituto (stub) de WebFaultException<T>: el WebHttpBehavior de Mono responde cualquier
// excepción como HTTP 500 con una falla en XML; este manejador responde la WebFaultException<T>
// con su código HTTP y su detalle en JSON, como lo hace WCF en .NET Framework.
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace Stubs
{
    /// <summary>
    /// Manejador de errores que se agrega al host para responder las WebFaultException con su código y su detalle en JSON
    /// </summary>
    public class ManejadorFallasWeb : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            Type tipo = error.GetType();
            if (!tipo.IsGenericType || tipo.GetGenericTypeDefinition() != typeof(WebFaultException<>))
                return;

            object detalle = tipo.GetProperty("Detail").GetValue(error, null);
            HttpResponseMessageProperty respuesta = new HttpResponseMessageProperty();
            respuesta.StatusCode = (HttpStatusCode)tipo.GetProperty("StatusCode").GetValue(error, null);
            respuesta.Headers[HttpResponseHeader.ContentType] = "application/json; charset=utf-8";

            fault = Message.CreateMessage(version, null, detalle, new DataContractJsonSerializer(tipo.GetGenericArguments()[0]));
            fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
            fault.Properties.Add(HttpResponseMessageProperty.Name, respuesta);
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher canal in serviceHostBase.ChannelDispatchers)
                canal.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
