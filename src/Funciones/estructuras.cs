/*
 * Plain data classes with auto-properties and no behavior, used to carry login results, screen
 * permissions, users, roles, screens and audit entries. Unset properties keep their defaults: null
 * for strings, 0 for ints, DateTime.MinValue for dates. The Bitacora class here lives in
 * WDServicio.estructuras and is a separate type from the static WDServicio.funciones.Bitacora.
 */
using System;
using System.Web;

namespace WDServicio.estructuras
{
    public class login
    {
        /// <summary>
        /// nRespuesta defaults to 0, which equals Estados.Error, so a login object left unset reads
        /// as an error.
        /// </summary>
        public int nRespuesta { get; set; }
        public string cSession { get; set; }
        public string cnomUsuario { get; set; }
        public int idRol { get; set; }
    }
    /// <summary>
    /// Repeats Pantalla's layout fields, apart from using cnombreP instead of cNombre, and adds
    /// five int permission flags. Positions and sizes are kept as strings, not numbers.
    /// </summary>
    public class Permiso
    {
        public string cnombreP { get; set; }
        public string cDescripcion { get; set; }
        public int nidPantalla { get; set; }
        public string cNombreT { get; set; }
        public string cUbicacion { get; set; }
        public string cEjeX { get; set; }
        public string cEjeY { get; set; }
        public string cImageU { get; set; }
        public string cImageI { get; set; }
        public string cHeight { get; set; }
        public string cWidth { get; set; }
        public string cVFrHeight { get; set; }
        public string vLeft { get; set; }
        public string vTop { get; set; }
        public string cDireccion { get; set; }
        public int nLeer { get; set; }
        public int nGuardar { get; set; }
        public int nModificar { get; set; }
        public int nBorrar { get; set; }
        public int nAdministra { get; set; }
    }
    /// <summary>
    /// A reduced form of Permiso: it keeps only the name, a cDivId string and the same five int
    /// flags.
    /// </summary>
    public class PermisoAsignar
    {
        public string cnombreP { get; set; }
        public string cDivId { get; set; }
        public int nLeer { get; set; }
        public int nGuardar { get; set; }
        public int nModificar { get; set; }
        public int nBorrar { get; set; }
        public int nAdministra { get; set; }


    }
    public class Usuario
    {
        public string cUsuario { get; set; }
        public string cNombre { get; set; }
        /// <summary>
        /// Non-nullable, so a missing change date appears as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime dFechaCambio { get; set; }
        public int nActivo { get; set; }
        public int nidrol { get; set; }
        public string cDesRol { get; set; }
        public string cEmail { get; set; }
        public string cLActive { get; set; }

    }
    public class Rol
    {
        public int nIdRol { get; set; }
        public string cDescripcion { get; set; }


    }
    public class Pantalla
    {
        public int nidPantalla { get; set; }
        public string cNombre { get; set; }
        public string cDescripcion { get; set; }
        public string cNombreT { get; set; }
        public string cUbicacion { get; set; }
        public string cEjeX { get; set; }
        public string cEjeY { get; set; }
        public string cImageU { get; set; }
        public string cImageI { get; set; }
        public string cHeight { get; set; }
        public string cWidth { get; set; }
        public string cVFrHeight { get; set; }
        public string vLeft { get; set; }
        public string vTop { get; set; }
        public string cDireccion { get; set; }
    }
    /// <summary>
    /// Matches the GL_BITACORA fields that registraBitacora fills, plus a long nId.
    /// </summary>
    public class Bitacora
    {
        public long nId { get; set; }
        public string cUsuario { get; set; }
        public DateTime dFecha { get; set; }
        public string cPantalla { get; set; }
        public string cAccion { get; set; }
        public string cResultado { get; set; }
    }
    public class persona
    {
        public int id { get; set; }
        public string nombre { get; set; }

    }
}
