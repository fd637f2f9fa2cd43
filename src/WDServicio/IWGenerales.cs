/*
 * The WCF contract of the general service: login, password change, session check and close,
 * create/modify/delete of roles, screens, users and permissions, lists, and the log. Every
 * administrative operation ends with the caller's user and session, which are checked before any
 * work is done. The int results are compared with the Estados codes, and 1 means success. In the
 * crearModif operations, the tests use pAccion 0 to create, 1 to modify and 2 to delete.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using WDServicio.estructuras;

namespace WDServicio
{
    [ServiceContract]
    public interface IWGenerales
    {
        [OperationContract]
        int crearModifRol(int pidRol, string pNomRol, int pAccion, string pUsuario, string pSession);

        [OperationContract]
        int crearModifPantalla(int pidPantalla, string pNomPant, string pDescPant, string pNombreT, string pUbicacion, string pEjeX, string pEjeY, string pImageU, string pImageI, string pHeight, string pWidth, string pVFrHeight, string pLeft, string pTop, string pDireccion, int pAccion, string pUsuario, string pSession);

        [OperationContract]
        int crearModifUsuario(string pUsuario, string pNomUsu, string pContrasena, int pIdRol, int pactivo, string pEmail, string pActive, string pusuModif, int pAccion, string pUsuarioV, string pSession);

        [OperationContract]
        int actualizaContrasena(string pUsuario, string pContrasenaAnt, string pContrasenaAct);

        /// <summary>
        /// Per the tests, ptipo 0 logs in with the stored password and 1 logs in against the domain
        /// accounts.
        /// </summary>
        [OperationContract]
        login ingresarSistema(string pUsuario, string pContrasenaAct, int ptipo);

        [OperationContract]
        DateTime ejemplo(DateTime a);

        [OperationContract]
        Bitacora Bitacora(long pnId, string pUsuario, string pSession);

        /// <summary>
        /// tipoL 0 lists the screens the role has no permission for, and 1 lists the permissions it
        /// holds.
        /// </summary>
        [OperationContract]
        List<Permiso> PermisosList(int idRol, string pUsuario, string pSession, int tipoL);

        [OperationContract]
        int crearModifPermiso(int pidPantalla, int pidRol, int pleer, int pguardar, int pmodificar, int pborrar, int pAdmin, int pAccion, string pUsuario, string pSession);

        [OperationContract]
        int validaSession(string pUsuario, string pSession);

        [OperationContract]
        int cerrarSession(string pUsuario, string pSession);

        [OperationContract]
        List<Usuario> UsuariosList(string pUsuario, string pSession);

        [OperationContract]
        List<Rol> RolesList(string pUsuario, string pSession);

        [OperationContract]
        List<Pantalla> PantallasList(string pUsuario, string pSession);

        [OperationContract]
        List<Bitacora> BitacoraList(string pUsuario, string pSession, DateTime pFechaI, DateTime pFechaF, string pUsuarioB);

        /// <summary>
        /// prueba, getpersona and ejemplo are echo operations with no database use.
        /// </summary>
        [OperationContract]
        persona prueba(persona p);

        [OperationContract]
        persona getpersona();
    }
}
