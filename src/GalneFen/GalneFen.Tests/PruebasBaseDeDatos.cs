using GalneFen.Modelo;
using Modelo;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace GalneFen.Tests
{
    /// <summary>
    /// Estados, VerificaHID, Activar y Email contra el sustituto de SQL Server con schema.sql y filas de la prueba
    /// </summary>
    public class PruebasBaseDeDatos : IClassFixture<Servicio>
    {
        private Servicio servicio;

        /// <summary>
        /// Preparar returns at once after its first call, so running it in every constructor costs
        /// nothing.
        /// </summary>
        public PruebasBaseDeDatos(Servicio servicio)
        {
            this.servicio = servicio;
            Entorno.Preparar();
        }

        /// <summary>
        /// Inserta un cliente con su licencia, que termina en los días indicados
        /// </summary>
        internal static void InsertarLicencia(string hwid, string rfc, int tipo, int diasParaTerminar)
        {
            // The cClientes row goes in before the HID_Serie row that carries the same RFC.
            // FechaFin is relative to the server's UTC clock, so a negative day count gives a
            // license that has already ended.
            Entorno.Ejecutar("INSERT INTO cClientes (RFC, Email, NombreContacto) VALUES ('" + rfc + "', 'c@ejemplo.mx', 'C') "
                + "INSERT INTO HID_Serie (HWID, Serie, TipoLicencia, FechaInicio, FechaFin, RFC) VALUES ('" + hwid + "', 'SERIE-" + hwid + "', "
                + tipo + ", '2026-01-02 03:04:05', DATEADD(DAY, " + diasParaTerminar + ", GETUTCDATE()), '" + rfc + "')");
        }

        [Fact]
        public void EstadosRegresaLos32OrdenadosPorNombre()
        {
            string respuesta;
            Assert.Equal(200, servicio.Post("Estados", "{}", out respuesta));
            List<string> nombres = Servicio.Leer<List<Estado>>(respuesta).Select(e => e.NombreEstado).ToList();

            Assert.Equal(32, nombres.Count);
            Assert.Equal(nombres.OrderBy(n => n, StringComparer.InvariantCultureIgnoreCase), nombres);
            // Sort order alone would pass for any 32 names. This pins one adjacent pair.
            Assert.Equal(nombres.IndexOf("México") + 1, nombres.IndexOf("Michoacán"));
        }

        [Fact]
        public void VerificaHIDRegresaLaLicenciaGuardadaY404SiNoExiste()
        {
            InsertarLicencia("HW-VERIFICA", "VERI010101AAA", 2, 30);

            HID_Serie licencia = servicio.VerificaHID("HW-VERIFICA");
            Assert.Equal("SERIE-HW-VERIFICA", licencia.Serie);
            Assert.Equal("VERI010101AAA", licencia.RFC);
            Assert.Equal(2, licencia.TipoLicencia);
            // The stored 2026-01-02 03:04:05 comes back as 2026-01-01 21:04:05, six hours earlier,
            // and the test pins that shift.
            Assert.Equal(new DateTime(2026, 1, 1, 21, 4, 5), licencia.FechaInicio);
            // FechaFin comes from the server clock, so the check allows a 0.1-day window instead
            // of an exact date.
            Assert.InRange((licencia.FechaFinal.Value - licencia.FechaConsulta).TotalDays, 29.9, 30.1);

            string respuesta;
            Assert.Equal(404, servicio.Post("VerificaHID", "{\"HID\":\"HW-NO-EXISTE\"}", out respuesta));
            Assert.Equal(404, Servicio.Leer<DatosErrorWS>(respuesta).CodigoError);
        }

        [Fact]
        public void ActivarUsaElCodigoUnaSolaVez()
        {
            InsertarLicencia("HW-ACTIVA", "ACTI010101AAA", 1, 15);
            Entorno.Ejecutar("INSERT INTO cCodigosActivacion (Serie) VALUES ('CODIGO-ACTIVA')");
            string peticion = "{\"HID\":\"HW-ACTIVA\",\"RFC\":\"ACTI010101AAA\",\"Serie\":\"CODIGO-ACTIVA\"}";

            string respuesta;
            Assert.Equal(200, servicio.Post("Activar", peticion, out respuesta));
            Assert.True(Servicio.Leer<Licencia>(respuesta).Activa);

            HID_Serie licencia = servicio.VerificaHID("HW-ACTIVA");
            // Activation turns a type-1 license with 15 days left into type 2, with the code as
            // the serial and 365 days from now.
            Assert.Equal(2, licencia.TipoLicencia);
            Assert.Equal("CODIGO-ACTIVA", licencia.Serie);
            Assert.InRange((licencia.FechaFinal.Value - licencia.FechaConsulta).TotalDays, 364.9, 365.1);

            // A code that was already used still answers 200, but with Activa false.
            Assert.Equal(200, servicio.Post("Activar", peticion, out respuesta));
            Assert.False(Servicio.Leer<Licencia>(respuesta).Activa);
        }

        [Fact]
        public void EmailRegresaLaPrimeraConfiguracionSMTP()
        {
            string respuesta;
            Assert.Equal(200, servicio.Post("Email", "{}", out respuesta));
            ConfiguracionSMTP configuracion = Servicio.Leer<ConfiguracionSMTP>(respuesta);

            Assert.Equal("127.0.0.1", configuracion.DireccionServidorSMTP);
            // This matches because Entorno wrote the local server's port into the first row.
            Assert.Equal(Entorno.Smtp.Puerto, configuracion.Puerto);
            Assert.Equal("secreto", configuracion.Contrasenia);
            Assert.Equal("ELDAVAN Respalda", configuracion.NombreAMostrar);
            Assert.False(configuracion.UtilizaSSL);
            Assert.True(configuracion.EsValorSistema);
        }
    }
}
