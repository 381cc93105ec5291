// Sustituto (stub) de SQL Server para correr y probar GalneFen en una máquina sin SQL Server: escucha en
// 127.0.0.1, habla el TDS que usa el SqlClient de Mono y ejecuta el T-SQL del proyecto en SQLite (Mono.Data.Sqlite).
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Inicio del servidor: una base de datos SQLite en memoria, con los archivos .sql indicados ya ejecutados
    /// </summary>
    public class ServidorSql
    {
        /// <summary>
        /// Uso: SqlServer.exe puerto [archivo.sql ...]
        /// </summary>
        public static void Main(string[] args)
        {
            Iniciar(int.Parse(args[0]), args.Skip(1));
            Console.WriteLine("SQL Server (sustituto) escuchando en 127.0.0.1," + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Ejecuta los archivos T-SQL y atiende a cada cliente que se conecta al puerto en un hilo propio
        /// </summary>
        public static void Iniciar(int puerto, IEnumerable<string> archivosSql)
        {
            SqliteFunction.RegisterFunction(typeof(IntercalacionCIAS));
            SqliteConnection conexion = new SqliteConnection("Data Source=:memory:");
            conexion.Open();

            InterpreteTSql interprete = new InterpreteTSql(conexion);
            foreach (string archivo in archivosSql)
                interprete.Ejecutar(File.ReadAllText(archivo), new Dictionary<string, object>(), lector => { });

            TcpListener escucha = new TcpListener(IPAddress.Loopback, puerto);
            escucha.Start();
            new Thread(() =>
            {
                while (true)
                {
                    SesionTds sesion = new SesionTds(escucha.AcceptTcpClient(), interprete);
                    new Thread(sesion.Atender) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
