// Parte del sustituto (stub) de SQL Server: la conexión TDS de un cliente.
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Atiende los mensajes TDS de un cliente: PRELOGIN sin cifrado, LOGIN7 con cualquier credencial,
    /// lotes de SQL y llamadas RPC a sp_executesql con parámetros nvarchar, int o NULL
    /// </summary>
    public class SesionTds
    {
        private const int TamanioPaquete = 4096;
        //SQL_Latin1_General_CP1_CI_AS
        private static readonly byte[] Intercalacion = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        //TYPE_INFO de las columnas: INTN, BITN, DATETIMN y NVARCHAR(4000) para el texto y lo demás
        private static readonly Dictionary<TypeCode, byte[]> TiposTds = new Dictionary<TypeCode, byte[]>
        {
            { TypeCode.Int32, new byte[] { 0x26, 4 } },
            { TypeCode.Int64, new byte[] { 0x26, 8 } },
            { TypeCode.Boolean, new byte[] { 0x68, 1 } },
            { TypeCode.DateTime, new byte[] { 0x6F, 8 } },
            { TypeCode.String, new byte[] { 0xE7, 0x40, 0x1F }.Concat(Intercalacion).ToArray() }
        };
        //VERSION, ENCRYPTION = no soportado, INSTOPT, THREADID, MARS y el terminador, luego sus datos
        private static readonly byte[] RespuestaPrelogin =
        {
            0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
            15, 0, 0x07, 0xD0, 0, 0, 0x02, 0x00, 0x00
        };

        private TcpClient cliente;
        private Stream red;
        private InterpreteTSql interprete;
        private BinaryWriter respuesta;

        public SesionTds(TcpClient cliente, InterpreteTSql interprete)
        {
            this.cliente = cliente;
            this.interprete = interprete;
            red = cliente.GetStream();
        }

        /// <summary>
        /// Responde cada mensaje del cliente hasta que cierra la conexión
        /// </summary>
        public void Atender()
        {
            try
            {
                byte tipo;
                byte[] mensaje;
                while ((mensaje = LeerMensaje(out tipo)) != null)
                {
                    respuesta = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
                    if (tipo == 0x12)
                        respuesta.Write(RespuestaPrelogin);
                    else if (tipo == 0x10)
                        Login();
                    else if (tipo == 0x06)
                        Done(0xFD, 0x20, 0);
                    else
                        Consulta(tipo, mensaje);
                    Enviar();
                }
            }
            catch (IOException)
            {
                //el cliente cerró la conexión
            }
            cliente.Close();
        }

        private void Login()
        {
            TokenConLongitud(0xE3, w => { w.Write((byte)7); w.Write((byte)5); w.Write(Intercalacion); w.Write((byte)0); });
            TokenConLongitud(0xE3, w => { w.Write((byte)4); Texto(w, TamanioPaquete.ToString()); Texto(w, TamanioPaquete.ToString()); });
            TokenConLongitud(0xAD, w =>
            {
                w.Write((byte)1);
                w.Write(new byte[] { 0x74, 0, 0, 0x04 });
                Texto(w, "GalneFen SqlServer");
                w.Write(new byte[] { 15, 0, 0, 0 });
            });
            Done(0xFD, 0, 0);
        }

        /// <summary>
        /// Ejecuta un lote de SQL (tipo 0x01) o una llamada RPC a sp_executesql (tipo 0x03) y escribe sus resultados
        /// </summary>
        private void Consulta(byte tipo, byte[] mensaje)
        {
            //el lote empieza después de ALL_HEADERS; la RPC trae además el ProcID y sus banderas
            int p = BitConverter.ToInt32(mensaje, 0);
            byte fin = tipo == 0x03 ? (byte)0xFE : (byte)0xFD;
            string lote = null;
            Dictionary<string, object> parametros = new Dictionary<string, object>();

            try
            {
                if (tipo == 0x01)
                    lote = Encoding.Unicode.GetString(mensaje, p, mensaje.Length - p);
                //cada parámetro: nombre, banderas y valor; los dos primeros, sin nombre, son @stmt y @params
                for (p += 6; tipo == 0x03 && p < mensaje.Length; )
                {
                    string nombre = Encoding.Unicode.GetString(mensaje, p + 1, mensaje[p] * 2);
                    p += 2 + mensaje[p] * 2;
                    object valor = LeerValor(mensaje, ref p);
                    if (lote == null)
                        lote = (string)valor;
                    else if (nombre.Length > 0)
                        parametros.Add(nombre, valor);
                }

                interprete.Ejecutar(lote, parametros, Resultado);
                Done(fin, 0, 0);
            }
            catch (Exception ex)
            {
                //una llave primaria repetida es el error 2627 de SQL Server
                bool duplicado = ex is SqliteException && ex.Message.Contains("UNIQUE constraint failed");
                TokenConLongitud(0xAA, w =>
                {
                    w.Write(duplicado ? 2627 : 50000);
                    w.Write((byte)1);
                    w.Write((byte)(duplicado ? 14 : 16));
                    w.Write((ushort)ex.Message.Length);
                    w.Write(ex.Message.ToCharArray());
                    Texto(w, "GalneFen SqlServer");
                    Texto(w, "");
                    w.Write(1);
                });
                Done(fin, 0x02, 0);
            }
        }

        /// <summary>
        /// Lee el valor de un parámetro RPC: INTN o NVARCHAR; NULL como DBNull
        /// </summary>
        private static object LeerValor(byte[] m, ref int p)
        {
            byte tipo = m[p++];
            if (tipo == 0x26)
            {
                int tamanio = m[p + 1];
                p += 2 + tamanio;
                return tamanio == 0 ? DBNull.Value : tamanio == 4 ? BitConverter.ToInt32(m, p - 4) : (object)BitConverter.ToInt64(m, p - 8);
            }
            if (tipo != 0xE7)
                throw new NotSupportedException("Tipo de parámetro TDS no soportado: 0x" + tipo.ToString("X2"));

            //longitud máxima y su intercalación; luego la longitud del valor, 0xFFFF para NULL
            int longitud = BitConverter.ToUInt16(m, p + 7);
            p += 9;
            if (longitud == 0xFFFF)
                return DBNull.Value;
            p += longitud;
            return Encoding.Unicode.GetString(m, p - longitud, longitud);
        }

        /// <summary>
        /// Escribe lo que dejó una instrucción: sus columnas y filas (COLMETADATA, ROW) o las filas afectadas, y su DONE
        /// </summary>
        private void Resultado(SqliteDataReader lector)
        {
            long filas = lector.RecordsAffected;
            if (lector.FieldCount > 0)
            {
                TypeCode[] tipos = new TypeCode[lector.FieldCount];
                respuesta.Write((byte)0x81);
                respuesta.Write((ushort)tipos.Length);
                for (int c = 0; c < tipos.Length; c++)
                {
                    tipos[c] = Type.GetTypeCode(lector.GetFieldType(c));
                    if (!TiposTds.ContainsKey(tipos[c]))
                        tipos[c] = TypeCode.String;
                    //UserType, Flags (admite NULL), TYPE_INFO y nombre
                    respuesta.Write(0);
                    respuesta.Write((ushort)1);
                    respuesta.Write(TiposTds[tipos[c]]);
                    Texto(respuesta, lector.GetName(c));
                }

                for (filas = 0; lector.Read(); filas++)
                {
                    respuesta.Write((byte)0xD1);
                    for (int c = 0; c < tipos.Length; c++)
                    {
                        byte[] datos = lector.IsDBNull(c) ? null : Bytes(tipos[c], lector.GetValue(c));
                        if (tipos[c] == TypeCode.String)
                            respuesta.Write((ushort)(datos == null ? 0xFFFF : datos.Length));
                        else
                            respuesta.Write((byte)(datos == null ? 0 : datos.Length));
                        respuesta.Write(datos ?? new byte[0]);
                    }
                }
            }
            Done(0xFD, 0x11, filas);
        }

        private static byte[] Bytes(TypeCode tipo, object valor)
        {
            if (tipo == TypeCode.Int32)
                return BitConverter.GetBytes(Convert.ToInt32(valor));
            if (tipo == TypeCode.Int64)
                return BitConverter.GetBytes(Convert.ToInt64(valor));
            if (tipo == TypeCode.Boolean)
                return BitConverter.GetBytes(Convert.ToBoolean(valor));
            if (tipo == TypeCode.String)
                return Encoding.Unicode.GetBytes(Convert.ToString(valor));

            //días desde 1900-01-01, luego trescientosavos de segundo desde la medianoche
            DateTime fecha = Convert.ToDateTime(valor);
            return BitConverter.GetBytes(fecha.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond << 32 | (uint)(fecha.Date - new DateTime(1900, 1, 1)).Days);
        }

        private void Done(byte token, ushort estado, long filas)
        {
            respuesta.Write(token);
            respuesta.Write(estado);
            respuesta.Write((ushort)0);
            respuesta.Write(filas);
        }

        private void TokenConLongitud(byte token, Action<BinaryWriter> contenido)
        {
            MemoryStream datos = new MemoryStream();
            contenido(new BinaryWriter(datos, Encoding.Unicode));
            respuesta.Write(token);
            respuesta.Write((ushort)datos.Length);
            respuesta.Write(datos.ToArray());
        }

        //B_VARCHAR: longitud en caracteres de un byte y el texto en UTF-16
        private static void Texto(BinaryWriter escritor, string texto)
        {
            escritor.Write((byte)texto.Length);
            escritor.Write(texto.ToCharArray());
        }

        /// <summary>
        /// Lee los paquetes de un mensaje hasta el que trae la bandera de fin; null cuando el cliente cerró la conexión
        /// </summary>
        private byte[] LeerMensaje(out byte tipo)
        {
            MemoryStream mensaje = new MemoryStream();
            byte[] encabezado = new byte[8];
            tipo = 0;
            do
            {
                if (!Leer(encabezado))
                    return null;
                tipo = encabezado[0];
                byte[] datos = new byte[(encabezado[2] << 8 | encabezado[3]) - 8];
                if (!Leer(datos))
                    return null;
                mensaje.Write(datos, 0, datos.Length);
            }
            while ((encabezado[1] & 0x01) == 0);
            return mensaje.ToArray();
        }

        private bool Leer(byte[] bufer)
        {
            for (int leidos = 0, n; leidos < bufer.Length; leidos += n)
            {
                if ((n = red.Read(bufer, leidos, bufer.Length - leidos)) == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Envía la respuesta en paquetes de tipo 0x04, el último con la bandera de fin
        /// </summary>
        private void Enviar()
        {
            byte[] datos = ((MemoryStream)respuesta.BaseStream).ToArray();
            int enviados = 0;
            byte numero = 1;
            do
            {
                int longitud = Math.Min(TamanioPaquete - 8, datos.Length - enviados);
                bool ultimo = enviados + longitud == datos.Length;
                red.Write(new byte[] { 0x04, (byte)(ultimo ? 1 : 0), (byte)((longitud + 8) >> 8), (byte)(longitud + 8), 0, 0, numero++, 0 }, 0, 8);
                red.Write(datos, enviados, longitud);
                enviados += longitud;
            }
            while (enviados < datos.Length);
        }
    }
}
