/*
 * Reads and writes license, customer and mail-setting rows in SQL Server for the web service. Each
 * method opens its own connection with MetodosGenerales.CADENA_CONEXION, runs one query or batch
 * and maps the result into model objects. The instance keeps one piece of state, the Central time
 * zone resolved in the constructor, and uses it to turn UTC values from the database into Central
 * time. SetHID_Demo creates the HID_Serie row that GetHID reads and ActivarLicencia later
 * upgrades. No method depends on another having been called first.
 */
using GalneFen.Modelo;
using Modelo;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace GalneFen.Datos
{
    public class ADLicencia
    {
        /// <summary>
        /// Resolved once per instance and used by every method that converts a UTC value from the
        /// database or from DateTime.UtcNow into Central time.
        /// </summary>
        private TimeZoneInfo zonaHorariaCentral;
        /// <summary>
        /// This is a Windows time zone identifier. On a host that does not know it,
        /// FindSystemTimeZoneById throws, so the constructor throws and no instance can be created.
        /// </summary>
        private string claveZonaHorariaCentral = "Central Standard Time";

        public ADLicencia()
        {
            //Para servidor
            zonaHorariaCentral = TimeZoneInfo.FindSystemTimeZoneById(claveZonaHorariaCentral);
        }

        public List<Estado> GetEstados()
        {
            // Gets every row of cEstados sorted by name. An empty table gives an empty list, never
            // null.
            List<Estado> listado = new List<Estado>();

            using (SqlConnection Conection = new SqlConnection(MetodosGenerales.CADENA_CONEXION))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = Conection;
                    command.CommandText = " SELECT IDEstado, NombreEstado FROM cEstados ORDER BY NombreEstado";
                    command.Connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Estado estado = new Estado()
                            {
                                IDEstado = Convert.ToInt32(reader["IDEstado"]),
                                NombreEstado = reader["NombreEstado"].ToString()
                            };

                            listado.Add(estado);
                        }
                    }

                }
                // Returning inside the using block still closes the connection before the caller
                // gets the list.
                return listado;
            }
        }


        public HID_Serie GetHID(string hid)
        {          
            // Stays null when no row matches the hardware ID; VerificaHID turns that null into a
            // 404.
            HID_Serie licencia = null;

            using (SqlConnection Conection = new SqlConnection(MetodosGenerales.CADENA_CONEXION))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = Conection;
                    // FechaConsulta is the database's own UTC clock at query time, so remaining
                    // days can be measured against that clock rather than the web host's.
                    command.CommandText = " SELECT HWID, Serie, TipoLicencia, FechaInicio, FechaFin, RFC, GETUTCDATE() FechaConsulta FROM HID_Serie WHERE HWID = @HWID";
                    command.Parameters.AddWithValue("@HWID", hid);
                    command.Connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                       // If several rows share the HWID, each one overwrites licencia, so the last
                       // row read is returned.
                       while (reader.Read())
                        {

                            // Stored times are UTC, and ConvertTimeFromUtc treats the reader's
                            // Unspecified-kind values as UTC. For example, a stored 18:00 becomes
                            // 12:00 under standard time (UTC-6) or 13:00 under daylight time
                            // (UTC-5). A NULL FechaFin maps to a null FechaFinal, while
                            // FechaInicio and FechaConsulta are converted with no null check.
                            licencia = new HID_Serie
                            {
                                FechaFinal = reader["FechaFin"] != DBNull.Value ?   TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(reader["FechaFin"]), zonaHorariaCentral) : (DateTime?)null,
                                FechaInicio =  TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(reader["FechaInicio"]), zonaHorariaCentral),
                                HID = reader["HWID"].ToString(),
                                RFC = reader["RFC"].ToString(),
                                Serie = reader["Serie"].ToString(),
                                TipoLicencia = Convert.ToInt32(reader["TipoLicencia"]),
                                FechaConsulta =  TimeZoneInfo.ConvertTimeFromUtc(Convert.ToDateTime(reader["FechaConsulta"]), zonaHorariaCentral),
                            };
                        }
                    }
                }
            }
            return licencia;
        }

        //Actualizado con peticion de activar demo con el formualrio de activacion 
        public void SetHID_Demo(Cliente cliente)
        {
            // Registers a demo. The customer row is inserted only when no cClientes row has this
            // RFC. A HID_Serie row is then always inserted with TipoLicencia 1, a start at the
            // current UTC time and an end 15 days later. The two statements run as one batch with
            // no explicit transaction, so a customer inserted here stays even if the HID_Serie
            // insert then fails.
            using (SqlConnection Conection = new SqlConnection(MetodosGenerales.CADENA_CONEXION))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = Conection;
                    // An existing customer is never updated, so address and contact values sent
                    // for a known RFC are discarded. A key violation from either insert surfaces
                    // as a SqlException, and the service layer ignores it when its number is 2627.
                    command.CommandText = @"   
                                    IF NOT EXISTS (SELECT * FROM cClientes WHERE RFC = @RFC )
                                    BEGIN
                                            INSERT INTO cClientes ( RFC, Domicilio, Calle, NoInt, NoExt, Colonia, CP, Estado, Email, Telefono, RazonSocial, NombreContacto)
                                                           VALUES ( @RFC, @Domicilio, @Calle, @NoInt, @NoExt, @Colonia, @CP, @Estado, @Email, @Telefono, @RazonSocial, @NombreContacto) 
                                    END

                                    INSERT INTO HID_Serie  (HWID, Serie, TipoLicencia, FechaInicio, FechaFin, RFC) VALUES
                                                           (@HWID, @Serie, 1,  GETUTCDATE(),  DATEADD(DAY,15, GETUTCDATE()), @RFC)

                                    ";


                    command.Parameters.AddWithValue("@RFC", cliente.RFC);

                    // Null or empty optional strings are sent as DBNull, so the column stores NULL
                    // rather than an empty string.
                    if (string.IsNullOrEmpty(cliente.RazonSocial))
                        command.Parameters.AddWithValue("@Domicilio", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@Domicilio", cliente.RazonSocial);

                    if (string.IsNullOrEmpty(cliente.Calle))
                        command.Parameters.AddWithValue("@Calle", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@Calle", cliente.Calle);

                    // NoInt and NoExt are nullable: their Value is sent when present and NULL
                    // otherwise.
                    if (cliente.NoInt != null)
                    {
                        command.Parameters.AddWithValue("@NoInt", cliente.NoInt.Value);
                    }
                    else
                        command.Parameters.AddWithValue("@NoInt", DBNull.Value);

                    if (cliente.NoExt != null)
                    {
                        command.Parameters.AddWithValue("@NoExt", cliente.NoExt.Value);
                    }
                    else
                        command.Parameters.AddWithValue("@NoExt", DBNull.Value);


                    if (string.IsNullOrEmpty(cliente.Colonia))
                        command.Parameters.AddWithValue("@Colonia", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@Colonia", cliente.Colonia);

                    if (string.IsNullOrEmpty(cliente.Telefono))
                        command.Parameters.AddWithValue("@Telefono", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@Telefono", cliente.Telefono);

                    if (string.IsNullOrEmpty(cliente.RazonSocial))
                        command.Parameters.AddWithValue("@RazonSocial", DBNull.Value);
                    else
                        command.Parameters.AddWithValue("@RazonSocial", cliente.RazonSocial);

                    // These four values are passed as they are, with no DBNull mapping, unlike the
                    // optional fields above.
                    command.Parameters.AddWithValue("@CP", cliente.CodigoPostal);
                    command.Parameters.AddWithValue("@Estado", cliente.Estado);
                    command.Parameters.AddWithValue("@Email", cliente.Email);
                    command.Parameters.AddWithValue("@NombreContacto", cliente.NombreContacto);

                    // cliente.HID_Serie must be set, because its HID becomes the new row's HWID.
                    // Serie always comes from MetodosGenerales.SERIE_DEMO, never from the request.
                    command.Parameters.AddWithValue("@HWID", cliente.HID_Serie.HID);
                    command.Parameters.AddWithValue("@Serie", MetodosGenerales.SERIE_DEMO);

                    command.Connection.Open();
                    command.ExecuteNonQuery();

                }
            }

        }

        public Licencia ActivarLicencia(HID_Serie HID)
        {
            // Becomes true only when the batch finds an unused activation code for the given
            // Serie.
            bool activa = false;

            using (SqlConnection Conection = new SqlConnection(MetodosGenerales.CADENA_CONEXION))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = Conection;
                    // A code counts as unused while FechaActivacion is NULL. Stamping it makes any
                    // later attempt with the same Serie return 0. The HID_Serie update touches
                    // only the row whose RFC and HWID both match. If none matches, the code is
                    // still stamped and the batch still returns 1.
                    command.CommandText = @"IF EXISTS(SELECT * FROM cCodigosActivacion WHERE FechaActivacion IS NULL AND Serie = @Serie)
                                                BEGIN
	                                                UPDATE cCodigosActivacion 
	                                                SET FechaActivacion = GETUTCDATE()
	                                                WHERE FechaActivacion IS NULL AND Serie = @Serie

	                                                UPDATE HID_Serie
	                                                SET Serie = @Serie, FechaFin = DATEADD(DAY,365,GETUTCDATE()), TipoLicencia = 2
	                                                WHERE RFC = @RFC AND HWID = @HWID

	                                                SELECT 1
                                                END
                                                ELSE
                                                BEGIN
	                                                SELECT 0
                                                END";

                    command.Parameters.AddWithValue("@Serie", HID.Serie);
                    command.Parameters.AddWithValue("@HWID", HID.HID);
                    command.Parameters.AddWithValue("@RFC", HID.RFC);


                    command.Connection.Open();
                    // ExecuteScalar reads the first column of the first result set. The UPDATEs
                    // produce none, so the value comes from SELECT 1 or SELECT 0, and
                    // Convert.ToBoolean maps 1 to true and 0 to false.
                    activa = Convert.ToBoolean( command.ExecuteScalar());

          
                }
            }
            // FechaActivacion is the web host's current time in Central time, not the value
            // stamped in the database. The new FechaFin is not returned, so GetHID must be called
            // to read it.
            Licencia licencia = new Licencia
            {
                Activa = activa,
                FechaActivacion = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zonaHorariaCentral)
            };


            return licencia;
        }




        public ConfiguracionSMTP GetConfiguracionSMTP()
        {
            // Stays null when ConfiguracionSMTP is empty. Callers that build a Mailer from the
            // result then fail on the null.
            ConfiguracionSMTP configuracionSMTP = null;

            using (SqlConnection Conection = new SqlConnection(MetodosGenerales.CADENA_CONEXION))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = Conection;
                    // TOP 1 has no ORDER BY, so when the table has several rows, SQL Server
                    // decides which one comes back.
                    command.CommandText = @"SELECT TOP 1 DireccionServidorSMTP, NombreUsuario, Contrasenia, Puerto, UtilizaSSL, DireccionDesde, NombreAMostrar, EsValorSistema
                        FROM ConfiguracionSMTP";
                    command.Connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Non-string columns go through Convert, so a NULL in Puerto,
                            // UtilizaSSL or EsValorSistema throws instead of falling back to a
                            // default.
                            configuracionSMTP = new ConfiguracionSMTP()
                            {
                                Contrasenia = reader["Contrasenia"].ToString(),
                                DireccionDesde = reader["DireccionDesde"].ToString(),
                                DireccionServidorSMTP =  reader["DireccionServidorSMTP"].ToString(),
                                EsValorSistema = Convert.ToBoolean( reader["EsValorSistema"]),
                                NombreAMostrar = reader["NombreAMostrar"].ToString(),
                                NombreUsuario = reader["NombreUsuario"].ToString(),
                                Puerto = Convert.ToInt32 (reader["Puerto"]),
                                UtilizaSSL = Convert.ToBoolean (reader["UtilizaSSL"]),
                            };
                        }
                    }

                }
                return configuracionSMTP;
            }
        }


        //obtiene los datos de los usuarios que les interesa saber cuando un nuevo cliente descarga la versión demo del respalda
        public List<InteresadosClientesNuevos> GetInteresadosClientesNuevos()
        {
            // An empty table gives an empty list, and in that case EnviarEmailNuevoUsuario sends
            // no mail.
            List<InteresadosClientesNuevos> listado = new List<InteresadosClientesNuevos>();

            using (SqlConnection Conection = new SqlConnection(MetodosGenerales.CADENA_CONEXION))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = Conection;
                    // SELECT * is read by column name, so the table needs Email and NombreCompleto
                    // columns; other columns are ignored. A NULL in either of these becomes an
                    // empty string through ToString.
                    command.CommandText = @" SELECT * FROM dbo.cInteresadosClientesNuevos";
                    
                    command.Connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            InteresadosClientesNuevos  interesados = new InteresadosClientesNuevos 
                            {
                                Email = reader["Email"].ToString(),
                                NombreCompleto = reader["NombreCompleto"].ToString(),
                            };

                            listado.Add(interesados);
                        }
                    }

                }
                return listado;
            }
        }


        //Los correos que usa la administración para Eldavan para notificar están en la BD Eldavan
        //en una tabla creada exprofeso para ello
        public ConfiguracionSMTP GetConfiguracionSMTP_Alice()
        {
            // Uses the same mapping and the same null-on-empty rule as GetConfiguracionSMTP, but
            // reads ConfiguracionSMTP_ALICE. That account is used for new-demo notices and is kept
            // apart from the one returned by the Email operation.
            ConfiguracionSMTP configuracionSMTP = null;

            using (SqlConnection Conection = new SqlConnection(MetodosGenerales.CADENA_CONEXION))
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.Connection = Conection;
                    command.CommandText = @"SELECT TOP 1 DireccionServidorSMTP, NombreUsuario, Contrasenia, Puerto, UtilizaSSL, DireccionDesde, NombreAMostrar, EsValorSistema
                        FROM ConfiguracionSMTP_ALICE";
                    command.Connection.Open();

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            configuracionSMTP = new ConfiguracionSMTP()
                            {
                                Contrasenia = reader["Contrasenia"].ToString(),
                                DireccionDesde = reader["DireccionDesde"].ToString(),
                                DireccionServidorSMTP =  reader["DireccionServidorSMTP"].ToString(),
                                EsValorSistema = Convert.ToBoolean( reader["EsValorSistema"]),
                                NombreAMostrar = reader["NombreAMostrar"].ToString(),
                                NombreUsuario = reader["NombreUsuario"].ToString(),
                                Puerto = Convert.ToInt32 (reader["Puerto"]),
                                UtilizaSSL = Convert.ToBoolean (reader["UtilizaSSL"]),
                            };
                        }
                    }

                }
                return configuracionSMTP;
            }
        }
    }
}
