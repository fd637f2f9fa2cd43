// Sustituto de System.DirectoryServices.AccountManagement (Active Directory) para Mono,
// que no trae ese ensamblado: no es el dominio real. Valida el usuario y la contraseña
// contra las cuentas de un archivo de texto, una por linea "usuario:contraseña", que
// nombra el ajuste CuentasDominio del archivo de configuracion; rechaza cualquier otra.
using System.Configuration;
using System.IO;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain
    }

    public class PrincipalContext
    {
        /// <summary>
        /// Ignores the context type; the real class binds to the current domain.
        /// </summary>
        public PrincipalContext(ContextType contextType)
        {
        }

        public bool ValidateCredentials(string userName, string password)
        {
            string archivo = ConfigurationManager.AppSettings["CuentasDominio"];
            if (string.IsNullOrEmpty(archivo))
                return false;
            archivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, archivo);
            if (!File.Exists(archivo))
                return false;
            foreach (string linea in File.ReadAllLines(archivo))
            {
                int separador = linea.IndexOf(':');
                if (separador > 0 && string.Equals(linea.Substring(0, separador).Trim(), userName, StringComparison.OrdinalIgnoreCase)
                    && linea.Substring(separador + 1) == password)
                    return true;
            }
            return false;
        }
    }
}
