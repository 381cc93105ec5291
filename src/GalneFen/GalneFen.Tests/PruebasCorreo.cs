using Modelo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace GalneFen.Tests
{
    /// <summary>
    /// SetCliente y EnviarBitacora hasta los correos que recibe el servidor SMTP
    /// </summary>
    public class PruebasCorreo : IClassFixture<Servicio>
    {
        private Servicio servicio;

        public PruebasCorreo(Servicio servicio)
        {
            this.servicio = servicio;
            Entorno.Preparar();
        }

        private static string Cliente(string rfc, string hwid)
        {
            // Only RFC and HWID change, so each test works on its own license row.
            return "{\"RFC\":\"" + rfc + "\",\"CodigoPostal\":\"64000\",\"Estado\":19,\"Email\":\"demo@ejemplo.mx\",\"NombreContacto\":\"Ana\",\"HID_Serie\":{\"HID\":\"" + hwid + "\"}}";
        }

        [Fact]
        public void SetClienteGuardaLaDemoYAvisaACadaInteresado()
        {
            string respuesta;
            Assert.Equal(200, servicio.Post("SetCliente", Cliente("DEMO010101AAA", "HW-DEMO"), out respuesta));

            HID_Serie licencia = servicio.VerificaHID("HW-DEMO");
            Assert.Equal(1, licencia.TipoLicencia);
            Assert.Equal(MetodosGenerales.SERIE_DEMO, licencia.Serie);
            // A new customer gets a type-1 demo license with SERIE_DEMO and 15 days.
            Assert.InRange((licencia.FechaFinal.Value - licencia.FechaConsulta).TotalDays, 14.9, 15.1);

            foreach (string interesado in new[] { "ventas@ejemplo.mx", "direccion@ejemplo.mx" })
            {
                // Other tests also mail these addresses, so filtering by HWID keeps their mails
                // out of the single-mail check.
                string correo = Assert.Single(Entorno.Smtp.CorreosPara(interesado).FindAll(c => Texto(c).Contains("HW-DEMO")));
                Assert.Contains("DEMO010101AAA", Texto(correo));
            }

            //el HWID repetido se ignora
            Assert.Equal(200, servicio.Post("SetCliente", Cliente("DEMO010101AAA", "HW-DEMO"), out respuesta));
        }

        [Fact]
        public void SetClienteSinServidorSMTPEscribeElErrorEnLaBitacoraYTerminaBien()
        {
            // Nothing listens on a fresh free port, so sending through the ConfiguracionSMTP_ALICE
            // settings fails. The request must still answer 200, grow the log and save the
            // license.
            Entorno.Ejecutar("UPDATE ConfiguracionSMTP_ALICE SET Puerto = " + Servicio.PuertoLibre());
            try
            {
                // The log may not exist before the first failure, which counts as length 0.
                long antes = File.Exists(MetodosGenerales.EMAIL_NEW_CUSTOMER_LOG_PATH) ? new FileInfo(MetodosGenerales.EMAIL_NEW_CUSTOMER_LOG_PATH).Length : 0;
                string respuesta;
                Assert.Equal(200, servicio.Post("SetCliente", Cliente("SMTP010101AAA", "HW-SIN-SMTP"), out respuesta));
                Assert.True(new FileInfo(MetodosGenerales.EMAIL_NEW_CUSTOMER_LOG_PATH).Length > antes);
                Assert.Equal(1, servicio.VerificaHID("HW-SIN-SMTP").TipoLicencia);
            }
            finally
            {
                // Restores the port so later tests in this class receive their mails again.
                Entorno.Ejecutar("UPDATE ConfiguracionSMTP_ALICE SET Puerto = " + Entorno.Smtp.Puerto);
            }
        }

        [Fact]
        public void EnviarBitacoraAdjuntaElPDFSoloConLicenciaVigente()
        {
            PruebasBaseDeDatos.InsertarLicencia("HW-VIGENTE", "VIGE010101AAA", 2, 30);
            // A day count of -1 leaves FechaFin a day in the past.
            PruebasBaseDeDatos.InsertarLicencia("HW-VENCIDA", "VENC010101AAA", 2, -1);
            byte[] pdf = Encoding.ASCII.GetBytes("%PDF-1.4 bitácora de prueba");

            foreach (string hwid in new[] { "HW-VIGENTE", "HW-VENCIDA" })
            {
                string respuesta;
                Assert.Equal(200, servicio.Post("EnviarBitacora", "{\"Serie\":{\"HID\":\"" + hwid + "\"},\"PDF64\":\"" + Convert.ToBase64String(pdf)
                    + "\",\"NombreArchivoPDF\":\"../" + hwid + ".pdf\",\"NombreServidorCompac\":\"SERVIDOR1\",\"FechaHoraServidorCliente\":\"\\/Date(1796920000000)\\/\","
                    + "\"ListadoDestinatarios\":[{\"NombreCompleto\":\"Luis\",\"Email\":\"luis-" + hwid + "@ejemplo.mx\"},{\"NombreCompleto\":\"Eva\",\"Email\":\"eva-" + hwid + "@ejemplo.mx\"}]}", out respuesta));
            }

            //el PDF se guarda en SERVER_FOLDER_PDF_PATH aunque su nombre traiga carpetas
            Assert.Equal(pdf, File.ReadAllBytes(Path.Combine(MetodosGenerales.SERVER_FOLDER_PDF_PATH, "HW-VIGENTE.pdf")));
            foreach (string destinatario in new[] { "luis", "eva" })
            {
                List<byte[]> partes = ServidorSmtp.Partes(Assert.Single(Entorno.Smtp.CorreosPara(destinatario + "-HW-VIGENTE@ejemplo.mx")));
                // Part 0 is the body text and part 1 is the attachment, which must come back byte
                // for byte.
                Assert.Equal(pdf, partes[1]);
                // The expired license still answers 200 but sends nothing.
                Assert.Empty(Entorno.Smtp.CorreosPara(destinatario + "-HW-VENCIDA@ejemplo.mx"));
            }
        }

        private static string Texto(string correo)
        {
            return Encoding.UTF8.GetString(ServidorSmtp.Partes(correo)[0]);
        }
    }
}
