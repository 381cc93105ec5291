// Parte del sustituto (stub) de SQL Server: traduce a SQLite el T-SQL del proyecto y lo ejecuta.
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Ejecuta lotes de T-SQL en SQLite: instrucciones sin punto y coma entre ellas, IF [NOT] EXISTS con BEGIN ... END y ELSE,
    /// GETUTCDATE(), DATEADD(DAY, n, x), SELECT TOP n y el prefijo dbo.
    /// </summary>
    public class InterpreteTSql
    {
        private const string FechaSQLite = "strftime('%Y-%m-%d %H:%M:%f'";

        //palabras con las que empieza una instrucción, fuera de paréntesis
        private static readonly Regex inicioInstruccion = new Regex(@"\G(SELECT|INSERT|UPDATE|DELETE|CREATE|IF|BEGIN|END|ELSE)\b", RegexOptions.IgnoreCase);
        //DATEADD(DAY, n, x), con paréntesis balanceados en x
        private static readonly Regex dateAdd = new Regex(@"DATEADD\s*\(\s*DAY\s*,([^,]+),((?:[^()]|(?<p>\()|(?<-p>\)))+)(?(p)(?!))\)", RegexOptions.IgnoreCase);
        private static readonly Regex selectTop = new Regex(@"^SELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);

        private SqliteConnection conexion;

        public InterpreteTSql(SqliteConnection conexion)
        {
            this.conexion = conexion;
        }

        /// <summary>
        /// Ejecuta el lote con sus parámetros y entrega el lector de cada instrucción ejecutada, en orden
        /// </summary>
        public void Ejecutar(string lote, Dictionary<string, object> parametros, Action<SqliteDataReader> resultado)
        {
            lote = Regex.Replace(lote, @"--[^\n]*", "");
            lote = Regex.Replace(lote, @"(\[dbo\]|\bdbo)\.", "", RegexOptions.IgnoreCase);
            lote = Regex.Replace(lote, @"GETUTCDATE\s*\(\s*\)", FechaSQLite + ",'now')", RegexOptions.IgnoreCase);
            lote = dateAdd.Replace(lote, FechaSQLite + ",$2,($1)||' days')");
            //el texto se compara como en SQL Server con la intercalación que se anuncia al cliente
            lote = Regex.Replace(lote, @"\bN?(VAR)?CHAR\s*\(\s*\d+\s*\)", "$0 COLLATE SQL_Latin1_General_CP1_CI_AS", RegexOptions.IgnoreCase);

            List<string> instrucciones = Dividir(lote);
            lock (conexion)
            {
                for (int i = 0; i < instrucciones.Count; )
                    i = Bloque(instrucciones, i, true, parametros, resultado);
            }
        }

        /// <summary>
        /// Ejecuta (o sólo salta, si no se debe ejecutar) la instrucción o el bloque que empieza en i; regresa dónde sigue
        /// </summary>
        private int Bloque(List<string> instrucciones, int i, bool ejecutar, Dictionary<string, object> parametros, Action<SqliteDataReader> resultado)
        {
            string instruccion = instrucciones[i];
            string palabra = instruccion.Split(' ', '\t', '\r', '\n', '(')[0].ToUpperInvariant();

            if (palabra == "BEGIN")
            {
                for (i++; !instrucciones[i].Equals("END", StringComparison.OrdinalIgnoreCase); )
                    i = Bloque(instrucciones, i, ejecutar, parametros, resultado);
                return i + 1;
            }

            if (palabra == "IF")
            {
                bool condicion = false;
                if (ejecutar)
                {
                    using (SqliteCommand comando = Comando("SELECT " + instruccion.Substring(2), parametros))
                        condicion = Convert.ToBoolean(comando.ExecuteScalar());
                }

                i = Bloque(instrucciones, i + 1, ejecutar && condicion, parametros, resultado);
                if (i < instrucciones.Count && instrucciones[i].Equals("ELSE", StringComparison.OrdinalIgnoreCase))
                    i = Bloque(instrucciones, i + 1, ejecutar && !condicion, parametros, resultado);
                return i;
            }

            if (ejecutar)
            {
                Match top = selectTop.Match(instruccion);
                if (top.Success)
                    instruccion = "SELECT " + instruccion.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;

                using (SqliteCommand comando = Comando(instruccion, parametros))
                using (SqliteDataReader lector = comando.ExecuteReader())
                    resultado(lector);
            }
            return i + 1;
        }

        private SqliteCommand Comando(string texto, Dictionary<string, object> parametros)
        {
            SqliteCommand comando = new SqliteCommand(texto, conexion);
            foreach (KeyValuePair<string, object> parametro in parametros)
                comando.Parameters.AddWithValue(parametro.Key, parametro.Value);
            return comando;
        }

        /// <summary>
        /// Separa el lote en instrucciones donde empieza una palabra de inicio fuera de paréntesis y de cadenas
        /// </summary>
        private static List<string> Dividir(string lote)
        {
            List<string> instrucciones = new List<string>();
            int profundidad = 0, inicio = 0;
            bool enCadena = false;

            for (int i = 0; i <= lote.Length; i++)
            {
                bool corte = i == lote.Length;
                if (!corte)
                {
                    char c = lote[i];
                    if (c == '\'')
                        enCadena = !enCadena;
                    else if (!enCadena && c == '(')
                        profundidad++;
                    else if (!enCadena && c == ')')
                        profundidad--;
                    else if (!enCadena && profundidad == 0 && (i == 0 || !char.IsLetterOrDigit(lote[i - 1]) && lote[i - 1] != '_' && lote[i - 1] != '@'))
                        corte = inicioInstruccion.IsMatch(lote, i);
                }

                if (corte)
                {
                    string instruccion = lote.Substring(inicio, i - inicio).Trim().TrimEnd(';').Trim();
                    if (instruccion.Length > 0)
                        instrucciones.Add(instruccion);
                    inicio = i;
                }
            }
            return instrucciones;
        }
    }
}
