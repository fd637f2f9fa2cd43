/*
 * Integer status codes returned by the service's methods; Bitacora reports only Success (1) or
 * Error (0), while the remaining codes describe login, password, session and data outcomes.
 */
using System.Web;

namespace WDServicio
{
    public class Estados
    {
        public const int Success = 1;
        /// <summary>
        /// Error is 0, the default of any unset int field, so an uninitialized status reads as
        /// Error.
        /// </summary>
        public const int Error = 0;
        public const int NoExistenDatos = 2;
        public const int UsuarioIncorrecto = 3;
        public const int ContrasenaIncorrecta = 4;
        public const int ContrasenaVencida = 5;
        public const int TamanoContrIncorr = 6;
        public const int VerificaContIncorrecta = 7;
        public const int SessionInvalida = 8;
        public const int DatosDuplicados = 9;
        public const int ContrasenaIgual = 10;
        public const int UsuarioInactivo = 11;
        public const int LogActiveNoAutorizado = 12;
        public const int LogPassNoAutorizado = 13;
    }
}
