/*
 * An Entity Framework Core context for the web desktop's PostgreSQL database, reached through
 * Npgsql with the connection string named webDesktopEntities in the configuration file. It exposes
 * five tables: users, roles, screens, screen permissions per role, and a log. OnConfiguring reads
 * the connection string each time a new context is built. OnModelCreating declares every primary
 * key because none of the key columns follows EF's naming convention. The entity classes carry no
 * navigation properties, so links such as a user's role by nid_rol must be joined by hand.
 */
using System;
using System.Configuration;
using Microsoft.EntityFrameworkCore;

namespace wcfWD
{
    //Contexto de la base de datos del escritorio web (PostgreSQL, App_Data/webDesktop.sql)
    public class webDesktopEntities : DbContext
    {
        /// <summary>
        /// With no table mapping given, EF Core names each table after its DbSet property, so these
        /// property names must match the database tables.
        /// </summary>
        public DbSet<GL_USUARIO> GL_USUARIO { get; set; }
        public DbSet<GL_ROL> GL_ROL { get; set; }
        public DbSet<GL_PANTALLA> GL_PANTALLA { get; set; }
        public DbSet<GL_PERMISO> GL_PERMISO { get; set; }
        public DbSet<GL_BITACORA> GL_BITACORA { get; set; }

        /// <summary>
        /// If the webDesktopEntities entry is missing from the configuration, the indexer returns
        /// null and the context fails on first use with a NullReferenceException.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            //cadena de conexion del archivo de configuracion
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["webDesktopEntities"].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Without these HasKey calls EF would throw while building the model, because
            // cUsuario, nid_rol, nIdPantalla and nId are not named Id or <Type>Id.
            modelBuilder.Entity<GL_USUARIO>().HasKey(n => n.cUsuario);
            //sesion en blanco cuando el usuario nuevo no la trae
            modelBuilder.Entity<GL_USUARIO>().Property(n => n.cSessionId).HasDefaultValue("");
            modelBuilder.Entity<GL_ROL>().HasKey(n => n.nid_rol);
            modelBuilder.Entity<GL_PANTALLA>().HasKey(n => n.nIdPantalla);
            // A composite key allows one permission row per screen and role pair. Find takes the
            // values in this order, screen first and then role.
            modelBuilder.Entity<GL_PERMISO>().HasKey(n => new { n.nIdPantalla, n.nid_rol });
            modelBuilder.Entity<GL_BITACORA>().HasKey(n => n.nId);
        }
    }

    /// <summary>
    /// The user is keyed by login name. The tests show how the fields are used: nActivo 0 blocks
    /// login, dFechaCambio dates the last password change, and cLActive "S" or "N" selects domain
    /// or password login.
    /// </summary>
    public class GL_USUARIO
    {
        public string cUsuario { get; set; }
        public string cNombre { get; set; }
        public string cContrasena { get; set; }
        public string cSessionId { get; set; }
        public int nid_rol { get; set; }
        public int nActivo { get; set; }
        public DateTime dFechaCambio { get; set; }
        public DateTime dfechaActu { get; set; }
        public string cUsuModif { get; set; }
        public string cEmail { get; set; }
        public string cLActive { get; set; }
    }
    public class GL_ROL
    {
        public int nid_rol { get; set; }
        public string cDescripcion { get; set; }
    }
    public class GL_PANTALLA
    {
        public int nIdPantalla { get; set; }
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
        public string cVleft { get; set; }
        public string cVtop { get; set; }
        public string cDireccion { get; set; }
    }
    /// <summary>
    /// Each right is an int flag, and the tests set each one to 0 or 1.
    /// </summary>
    public class GL_PERMISO
    {
        public int nIdPantalla { get; set; }
        public int nid_rol { get; set; }
        public int nleer { get; set; }
        public int nguardar { get; set; }
        public int nmodificar { get; set; }
        public int nBorrar { get; set; }
        public int nAdministra { get; set; }
    }
    /// <summary>
    /// One row per logged action. cPantalla names the area, such as "login" or "usuario", and
    /// cResultado holds the outcome, such as "CORRECTO".
    /// </summary>
    public class GL_BITACORA
    {
        public long nId { get; set; }
        public string cUsuario { get; set; }
        public DateTime dFecha { get; set; }
        public string cPantalla { get; set; }
        public string cAccion { get; set; }
        public string cResultado { get; set; }
    }
}
