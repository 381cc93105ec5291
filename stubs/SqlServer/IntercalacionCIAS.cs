// Parte del sustituto (stub) de SQL Server: la intercalación que anuncia al cliente.
using Mono.Data.Sqlite;
using System.Globalization;

namespace Stubs.SqlServer
{
    /// <summary>
    /// SQL_Latin1_General_CP1_CI_AS en SQLite: compara y ordena el texto sin distinguir mayúsculas, con los acentos en su lugar
    /// </summary>
    [SqliteFunction(Name = "SQL_Latin1_General_CP1_CI_AS", FuncType = FunctionType.Collation)]
    public class IntercalacionCIAS : SqliteFunction
    {
        public override int Compare(string param1, string param2)
        {
            return string.Compare(param1, param2, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase);
        }
    }
}
