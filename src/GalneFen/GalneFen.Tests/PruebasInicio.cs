using Xunit;

namespace GalneFen.Tests
{
    /// <summary>
    /// La ruta de error que comparten todas las operaciones, con el servicio hospedado como lo hospeda el inicio
    /// </summary>
    public class PruebasInicio
    {
        [Fact]
        public void SinBaseDeDatosEstadosRespondeError666EnJSONYSigueSirviendo()
        {
            string cadenaOriginal = MetodosGenerales.CADENA_CONEXION;
            // Nothing listens on this port and the timeout is 2 seconds, so every database call
            // fails quickly.
            MetodosGenerales.CADENA_CONEXION = "Data Source=127.0.0.1," + Servicio.PuertoLibre() + ";User Id=sa;Password=sa;Connect Timeout=2";
            try
            {
                using (Servicio servicio = new Servicio())
                {
                    // The second round shows the host still answers after a failure.
                    for (int i = 0; i < 2; i++)
                    {
                        string respuesta;
                        Assert.Equal(400, servicio.Post("Estados", "{}", out respuesta));
                        Assert.Equal(666, Servicio.Leer<GalneFen.Modelo.DatosErrorWS>(respuesta).CodigoError);
                    }
                }
            }
            finally
            {
                MetodosGenerales.CADENA_CONEXION = cadenaOriginal;
            }
        }
    }
}
