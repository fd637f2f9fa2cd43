/*
 * Serves the WCF contract IWGenerales. It maintains rows in GL_ROL, GL_PANTALLA, GL_USUARIO and
 * GL_PERMISO, authenticates users and reads GL_BITACORA, and each method opens its own
 * webDesktopEntities context and disposes it in finally. ingresarSistema must run first: on
 * success it writes a random ten-character token into the user's cSessionId and returns it. Most
 * other methods take pUsuario and pSession and go on only when that stored token is non-blank and
 * equal to the supplied one; cerrarSession blanks it again. Write methods return Estados codes and
 * pass the outcome to funciones.Bitacora.registraBitacora, while list and lookup methods return
 * empty results when the session check fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using wcfWD;
using WDServicio.estructuras;
using WDServicio.funciones;
using System.Data.Entity;
using System.DirectoryServices.AccountManagement;
using System.ServiceModel.Activation;
using System.Security.Cryptography;

namespace WDServicio
{
    /// <summary>
    /// With RequirementsMode Allowed the service runs whether or not the host turns on ASP.NET
    /// compatibility mode; it neither demands nor refuses it.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class WGenerales : IWGenerales
    {
        
        #region variablesGlobales
        
        /// <summary>
        /// Shared by every instance and every call through the static indiceAleatorio, and the only
        /// source of randomness for the session tokens built in ingresarSistema.
        /// </summary>
        private static RandomNumberGenerator random = RandomNumberGenerator.Create();
        /// <summary>
        /// Alphabet for session tokens: 26 upper-case letters and then 10 digits, 36 characters in
        /// all, so a ten-character token has 36^10 possible values.
        /// </summary>
        private const string chars = @"ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        /// Returns an index in 0..max-1 by reading four random bytes as an unsigned 32-bit number
        /// and taking its remainder by max. For example, bytes that read as 100 with max 36 give
        /// 100 % 36 = 28, which is the character '2' in chars. A max of 0 would divide by zero; the
        /// only caller passes chars.Length, which is 36.
        /// </summary>
        private static int indiceAleatorio(int max)
        {
            byte[] buffer = new byte[4];
            random.GetBytes(buffer);
            // The remainder is taken on unsigned values so the result is never negative; a signed
            // read could yield a negative remainder and an invalid index.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)max);
        }
        #endregion

        #region Metodos
        
        /// <summary>
        /// Inserts, renames or deletes a GL_ROL row, chosen by pAccion: 0 adds a role with
        /// description pNomRol and never assigns pidRol, 1 renames role pidRol, and any other value
        /// deletes it. Returns Estados.Success, SessionInvalida, UsuarioIncorrecto, NoExistenDatos
        /// when pidRol has no row, or Error when anything throws.
        /// </summary>
        public int crearModifRol(int pidRol, string pNomRol, int pAccion, string pUsuario, string pSession)
        {
            string strErrorL = "";
            webDesktopEntities context = null;
            try
            {
                // Builds the log text first: pAccion 1, pidRol 4 and pNomRol " Admin " give
                // "update ROL 4,Admin". It sits inside the try, so a null pNomRol makes Trim throw
                // and the catch logs with an empty description.
                strErrorL = (pAccion == 0 ? "insert" : (pAccion == 1 ? "update" : "delete")) + " ROL " + pidRol.ToString().Trim() + "," + pNomRol.Trim();
                context = new webDesktopEntities(); 

                // FirstOrDefault gives null when no GL_USUARIO row has this cUsuario, which
                // returns UsuarioIncorrecto below before any change is made.
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    // Session gate repeated in the other protected methods: the stored token,
                    // trimmed, must equal the trimmed pSession and must not be blank. The blank
                    // test is needed because a logged-out user has "" stored, and a supplied "  "
                    // would trim to an equal value and pass the first test.
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return Estados.SessionInvalida; //sesion invalida
                    }
                }
                else
                    return Estados.UsuarioIncorrecto; //no existe usuario

                // Only 0 and 1 are tested, so every other value, such as 2 or -1, reaches the
                // delete branch.
                if (pAccion == 0) //insertar registro
                {
                    GL_ROL rol = new GL_ROL();
                    rol.cDescripcion = pNomRol;
                    context.GL_ROL.Add(rol);
                    // SaveChanges runs before the log call, so a success entry is written only
                    // once the row is stored; a failing save goes to the catch and is logged with
                    // the exception message instead.
                    context.SaveChanges();
                    
                    funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "rol", strErrorL, "CORRECTO");
                    return Estados.Success;
                }
                else if (pAccion == 1)//actualizar
                {
                    // Update and delete both look the role up by nid_rol; a missing id returns
                    // NoExistenDatos without writing a log entry.
                    GL_ROL rol = (from n in context.GL_ROL
                                  where n.nid_rol == pidRol
                                  select n).FirstOrDefault();
                    if (rol != null)
                    {
                        rol.cDescripcion = pNomRol;
                        context.SaveChanges();
                        
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "rol", strErrorL, "CORRECTO");
                        return Estados.Success;
                    }
                    return Estados.NoExistenDatos;//no existe rol
                }
                else //eliminar
                {
                    GL_ROL rol = (from n in context.GL_ROL
                                  where n.nid_rol == pidRol
                                  select n).FirstOrDefault();
                    if (rol != null)
                    {
                        context.GL_ROL.Remove(rol);
                        context.SaveChanges();
                        
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "rol", strErrorL, "CORRECTO");
                        return Estados.Success;
                    }
                    return Estados.NoExistenDatos;
                }
            }
            catch (Exception ex)
            {
                // Any exception raised inside the try, from a null argument or from the database,
                // ends here: it is logged with the exception message as the result and reported as
                // Estados.Error.
                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "rol", strErrorL, ex.Message);
                return Estados.Error;
            }
            finally
            {
                // Runs on every return path, including the early session returns; context is still
                // null only when the failure came before the constructor finished.
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Applies the pAccion scheme of crearModifRol to GL_PANTALLA: 0 inserts a row built from
        /// all the parameters, 1 overwrites row pidPantalla, and any other value deletes it. The
        /// size and position values are kept as strings exactly as passed, with no parsing or
        /// trimming.
        /// </summary>
        public int crearModifPantalla(int pidPantalla, string pNomPant, string pDescPant, string pNombreT, string pUbicacion, string pEjeX, string pEjeY, string pImageU, string pImageI, string pHeight, string pWidth, string pVFrHeight, string pLeft, string pTop, string pDireccion, int pAccion, string pUsuario, string pSession)
        {
            string strErrorL = "";
            webDesktopEntities context = null;
            try
            {

                // The log text carries the id and the values up to pImageU only; pImageI, the size
                // and position values and pDireccion are stored but not written into it. Any of
                // the strings trimmed here being null throws and is caught.
                strErrorL = (pAccion == 0 ? "insert" : (pAccion == 1 ? "update" : "delete")) + " PANTALLA " + pidPantalla.ToString().Trim() + "," + pNomPant.Trim() + "," + pDescPant.Trim() + "," + pNombreT.Trim() + "," + pUbicacion.Trim() + "," + pEjeX.Trim() + "," + pEjeY.Trim() + "," + pImageU.Trim();
                context = new webDesktopEntities();
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return Estados.SessionInvalida; //sesion invalida
                    }
                }
                else
                    return Estados.UsuarioIncorrecto; //no existe usuario

                if (pAccion == 0) //insertar registro
                {
                    GL_PANTALLA pant = new GL_PANTALLA();
                    pant.cDescripcion = pDescPant;
                    pant.cNombre = pNomPant;
                    pant.cNombreT = pNombreT;
                    pant.cUbicacion = pUbicacion;
                    pant.cEjeX = pEjeX;
                    pant.cEjeY = pEjeY;
                    pant.cImageU = pImageU;
                    pant.cImageI = pImageI;
                    pant.cHeight = pHeight;
                    pant.cWidth = pWidth;
                    pant.cVFrHeight = pVFrHeight;
                    pant.cVleft = pLeft;
                    pant.cVtop = pTop;
                    pant.cDireccion = pDireccion;
                    context.GL_PANTALLA.Add(pant);
                    context.SaveChanges();
                    funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "pantalla", strErrorL, "CORRECTO");
                    return Estados.Success;
                }
                else if (pAccion == 1)//actualizar
                {
                    // An update replaces all fourteen columns, so callers must resend the current
                    // values for fields they do not mean to change.
                    GL_PANTALLA pant = (from n in context.GL_PANTALLA
                                        where n.nIdPantalla == pidPantalla
                                        select n).FirstOrDefault();
                    if (pant != null)
                    {
                        pant.cNombre = pNomPant;
                        pant.cDescripcion = pDescPant;
                        pant.cNombreT = pNombreT;
                        pant.cUbicacion = pUbicacion;
                        pant.cEjeX = pEjeX;
                        pant.cEjeY = pEjeY;
                        pant.cImageU = pImageU;
                        pant.cImageI = pImageI;
                        pant.cHeight = pHeight;
                        pant.cWidth = pWidth;
                        pant.cVFrHeight = pVFrHeight;
                        pant.cVleft = pLeft;
                        pant.cVtop = pTop;
                        pant.cDireccion = pDireccion;
                        context.SaveChanges();
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "pantalla", strErrorL, "CORRECTO");
                        return Estados.Success;
                    }
                    return Estados.NoExistenDatos;//no existe pantalla
                }
                else //eliminar
                {
                    // Deletion needs only pidPantalla, but the strings used in the log text are
                    // still trimmed above, so they must be non-null even here.
                    GL_PANTALLA pant = (from n in context.GL_PANTALLA
                                        where n.nIdPantalla == pidPantalla
                                        select n).FirstOrDefault();
                    if (pant != null)
                    {
                        context.GL_PANTALLA.Remove(pant);
                        context.SaveChanges();
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "pantalla", strErrorL, "CORRECTO");
                        return Estados.Success;
                    }
                    return Estados.NoExistenDatos;
                }
            }
            catch (Exception ex)
            {
                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "pantalla", strErrorL, ex.Message);
                return Estados.Error;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates or updates a GL_USUARIO row. pUsuarioV and pSession identify the caller for the
        /// session gate, while pUsuario is the login name being written. pAccion 0 creates; every
        /// other value, including 2, takes the update path, although the log text reads delete for
        /// values other than 0 and 1. There is no delete branch.
        /// </summary>
        public int crearModifUsuario(string pUsuario, string pNomUsu, string pContrasena, int pIdRol, int pactivo, string pEmail, string pActive, string pusuModif, int pAccion, string pUsuarioV, string pSession)
        {
            HashEncript hash = new HashEncript();
            string strErrorL = "";
            webDesktopEntities context = null;
            try
            {

                // The log text is built from the target's fields and never includes pContrasena.
                strErrorL = (pAccion == 0 ? "insert" : (pAccion == 1 ? "update" : "delete")) + " USUARIO: " + pUsuario.Trim() + "," + pNomUsu.Trim() + "," + pIdRol.ToString() + "," + pactivo.ToString() + "," + pusuModif.Trim() + "," + pEmail.Trim() + "," + pActive.Trim();

                context = new webDesktopEntities();

                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuarioV).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return Estados.SessionInvalida; //sesion invalida
                    }
                }
                else
                    return Estados.UsuarioIncorrecto; //no existe usuario

                if (pAccion == 0) //insertar registro
                {
                    // Login names are kept unique by this lookup: an existing cUsuario returns
                    // DatosDuplicados before anything is added.
                    GL_USUARIO usu2 = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                    if (usu2 != null)
                        return Estados.DatosDuplicados; //usuario existe
                    usu2 = new GL_USUARIO();
                    usu2.cNombre = pNomUsu.Trim();
                    // A new user starts with a blank password and a null session. With a blank
                    // password, a ptipo 0 login in ingresarSistema answers ContrasenaVencida and
                    // actualizaContrasena skips the old-password check, so a password must be set
                    // there before a ptipo 0 login can succeed.
                    usu2.cContrasena = "";
                    usu2.cSessionId = null;
                    usu2.nid_rol = pIdRol;
                    usu2.nActivo = pactivo;
                    usu2.dFechaCambio = DateTime.Now;
                    usu2.cUsuario = pUsuario.Trim();
                    usu2.dfechaActu = DateTime.Now;
                    usu2.cUsuModif = pusuModif;
                    usu2.cEmail = pEmail.Trim();
                    // cLActive decides which login path ingresarSistema accepts: "S" refuses ptipo
                    // 0 logins and "N" refuses the other path; any other value is refused by
                    // neither.
                    usu2.cLActive = pActive.Trim();

                    context.GL_USUARIO.Add(usu2);
                    context.SaveChanges();
                    funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "usuario", strErrorL, "CORRECTO");
                    return Estados.Success;
                }
                else //actualizar
                {
                    // The update matches on cUsuario, so the login name itself cannot be changed
                    // here; an unknown name returns NoExistenDatos.
                    GL_USUARIO usu2 = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                    if (usu2 != null)
                    {
                        usu2.cNombre = pNomUsu.Trim();
                        // Only the exact string "si" resets the password to blank, sending the
                        // user through the blank-password handling of actualizaContrasena and
                        // ingresarSistema; any other value leaves the stored hash as it is.
                        // dFechaCambio is not touched on update.
                        if (pContrasena == "si")
                            usu2.cContrasena = "";
                        usu2.nid_rol = pIdRol;
                        usu2.nActivo = pactivo;
                        usu2.dfechaActu = DateTime.Now;
                        usu2.cUsuModif = pusuModif;
                        usu2.cEmail = pEmail;
                        usu2.cLActive = pActive.Trim();
                        context.SaveChanges();
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "usuario", strErrorL, "CORRECTO");
                        return Estados.Success;
                    }
                    return Estados.NoExistenDatos;//no existe usuario
                }
            }
            catch (Exception ex)
            {
                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "usuario", strErrorL, ex.Message);
                return Estados.Error;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }


        /// <summary>
        /// Replaces a user's password hash. It takes no session token: the previous password is the
        /// only proof asked for, and it is waived when the stored value is blank. Returns
        /// VerificaContIncorrecta when pContrasenaAnt does not match, ContrasenaIgual when the new
        /// password matches the current hash, UsuarioIncorrecto for an unknown user, Success or
        /// Error.
        /// </summary>
        public int actualizaContrasena(string pUsuario,string pContrasenaAnt , string pContrasenaAct)
        {
            HashEncript hash = new HashEncript();
            webDesktopEntities context = null;
            // Built outside the try, so a null pUsuario throws to the caller instead of being
            // logged.
            string strErrorL = "actualiza contraseña usuario " + pUsuario.Trim();
            try
            {
                context = new webDesktopEntities();
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    //comparar contraseña
                    if (usu.cContrasena.Trim() != "") //comparar la anterior con la actual  SI LA CONTRASENA ANTERIOR BLANCO ES POR QUE USUARIO OLVIDO PASS
                    {
                        // VerifyHash compares the trimmed plaintext with the stored hash; a blank
                        // stored value skips this, so a reset password can be replaced without
                        // knowing the old one.
                        if (!hash.VerifyHash(pContrasenaAnt.Trim(), usu.cContrasena.Trim()))
                        {
                            return Estados.VerificaContIncorrecta; //contraseña incorrecta
                        }
                    }
                    // Rejects reuse: if the new password verifies against the current hash the
                    // method returns ContrasenaIgual. With a blank stored value there is nothing
                    // to compare, so this is skipped as well.
                    if (usu.cContrasena.Trim()!="")
                        if (hash.VerifyHash(pContrasenaAct.Trim(), usu.cContrasena.Trim())) //comparar que no sea la misma contrasena
                        return Estados.ContrasenaIgual;
                    // The new hash replaces the old one, and the new dFechaCambio restarts the
                    // 20-day limit checked by ingresarSistema.
                    usu.cContrasena = hash.ComputeHash(pContrasenaAct.Trim(), null);
                    usu.dFechaCambio = DateTime.Now;
                    context.SaveChanges();
                    
                    funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "CORRECTO");
                    return Estados.Success;
                }
                return Estados.UsuarioIncorrecto;
            }
            catch (Exception ex)
            {
                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, ex.Message);
                return Estados.Error;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Authenticates pUsuario and, on success, issues a new session token. ptipo 0 checks the
        /// password against the stored hash and its age; any other ptipo checks it against the
        /// domain through PrincipalContext. The returned login carries cSession, nRespuesta as an
        /// Estados code, cnomUsuario and idRol; on every refusal cSession is "" and nRespuesta
        /// gives the reason.
        /// </summary>
        public estructuras.login ingresarSistema(string pUsuario, string pContrasenaAct, int ptipo)
        {
            HashEncript hash = new HashEncript();
            estructuras.login usuario = new estructuras.login();
            string strErrorL = "INGRESO AL SISTEMA USUARIO " + pUsuario.Trim();
            webDesktopEntities context = null;
            string numero;
            DateTime hoy = DateTime.Now;
            // Constructed before the try, even when ptipo 0 never uses it, so a failure here is
            // neither caught nor logged.
            PrincipalContext principalContext = new PrincipalContext(ContextType.Domain);

            try
            {
                context = new webDesktopEntities();
                GL_USUARIO user = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                
                if (user != null)
                {
                    // nActivo 0 refuses the login on both paths; this branch does not return early
                    // but falls through to the final return, with no token issued.
                    if (user.nActivo == 0)
                    {
                        usuario.cSession = "";
                        usuario.nRespuesta = Estados.UsuarioInactivo; //usuario inactivo
                        usuario.cnomUsuario = "";
                        usuario.idRol = 0;
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "usuario inactivo");
                    }
                    else
                    {
                        // Checks run in this order and the first failure returns: blank stored
                        // password (ContrasenaVencida), cLActive "S" (LogPassNoAutorizado), hash
                        // mismatch (ContrasenaIncorrecta), then age. Because the blank check comes
                        // first, a user whose password was reset is told it expired rather than
                        // that it is wrong.
                        if (ptipo == 0)//AD no vence contraseña
                        {
                            if (user.cContrasena.Trim() == "") //CONTRASENA VENCIO
                            {
                                usuario.cSession = "";
                                usuario.nRespuesta = Estados.ContrasenaVencida;
                                usuario.cnomUsuario = "";
                                usuario.idRol = 0;
                                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "contraseña vencida");
                                return usuario;
                            }
                            if (user.cLActive == "S")
                            {
                                usuario.cSession = "";
                                usuario.nRespuesta = Estados.LogPassNoAutorizado;
                                usuario.cnomUsuario = "";
                                usuario.idRol = 0;
                                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "Usuario no está autorizado para ingresar con datos de base de datos");
                                return usuario;
                            }
                            if (!hash.VerifyHash(pContrasenaAct.Trim(), user.cContrasena))
                            {
                                usuario.cSession = "";
                                usuario.nRespuesta = Estados.ContrasenaIncorrecta; //contraseña incorrecta
                                usuario.cnomUsuario = "";
                                usuario.idRol = 0;
                                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "contraseña incorrecta");
                                return usuario;
                            }
                            // Age in days since dFechaCambio; more than 20 expires the password. A
                            // change made 20.5 days ago gives TotalDays 20.5 and is refused, while
                            // one exactly 20 days ago still passes. The age is checked only after
                            // the password has verified.
                            if ((hoy - user.dFechaCambio).TotalDays > 20)
                            {
                                usuario.cSession = "";
                                usuario.nRespuesta = Estados.ContrasenaVencida; //contraseña vencida
                                usuario.cnomUsuario = "";
                                usuario.idRol = 0;
                                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "contraseña vencida");
                                return usuario;
                            }
                        }//fin ad 0
                        else
                        {
                            // The domain path ignores cContrasena and dFechaCambio; only cLActive
                            // "N" or a failed ValidateCredentials can refuse it.
                            if (user.cLActive == "N")
                            {
                                usuario.cSession = "";
                                usuario.nRespuesta = Estados.LogActiveNoAutorizado;
                                usuario.cnomUsuario = "";
                                usuario.idRol = 0;
                                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "Usuario no está autorizado para ingresar con datos de active directory");
                                return usuario;
                            }
                            // The trimmed name and password go to ValidateCredentials; a false
                            // result is reported with the same ContrasenaIncorrecta code as a hash
                            // mismatch, so callers cannot tell the two paths apart by code.
                            if (!principalContext.ValidateCredentials(pUsuario.Trim(), pContrasenaAct.Trim()))
                            {
                                usuario.cSession = "";
                                usuario.nRespuesta = Estados.ContrasenaIncorrecta; //contraseña incorrecta
                                usuario.cnomUsuario = "";
                                usuario.idRol = 0;
                                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "contraseña incorrecta");
                                return usuario;
                            }
                        }
                        // Enumerable.Repeat yields the 36-character alphabet ten times, and one
                        // character is picked from each copy at the index given by
                        // indiceAleatorio: index 0 gives 'A' and index 35 gives '9'. The result is
                        // ten letters or digits.
                        numero = new string(Enumerable.Repeat(chars, 10).Select(s => s[indiceAleatorio(s.Length)]).ToArray());
                        // Overwrites any earlier token, so a previous login of the same user stops
                        // passing the session checks of the other methods. SaveChanges comes
                        // before the result is filled, so a failed save reaches the catch and no
                        // token is returned.
                        user.cSessionId = numero;
                        context.SaveChanges();
                        usuario.cSession = numero;
                        usuario.nRespuesta = Estados.Success;
                        usuario.cnomUsuario = user.cNombre;
                        usuario.idRol = user.nid_rol;
                      
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "CORRECTO");
                    }
                }
                else
                {
                    // cnomUsuario and idRol are not assigned on this path.
                    usuario.cSession = "";
                    usuario.nRespuesta = Estados.UsuarioIncorrecto; //usuario no existe
                    funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, "USUARIO NO EXISTE");
                }

                return usuario;
            }
            catch (Exception ex)
            {
                // Any exception gives Estados.Error with an empty token.
                usuario.cSession = "";
                usuario.nRespuesta = Estados.Error;
                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "login", strErrorL, ex.Message);
                return usuario;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns its argument unchanged, with no database or session access.
        /// </summary>
        public DateTime ejemplo(DateTime a)
        {
            return a;
        }

        /// <summary>
        /// Reads one GL_BITACORA row by nId for a caller with a valid session. A failed session
        /// check, an unknown caller and a missing row all return the same new estructuras.Bitacora
        /// with nothing assigned, so callers cannot tell these cases apart.
        /// </summary>
        public estructuras.Bitacora Bitacora(long pnId, string pUsuario, string pSession)
        {
            estructuras.Bitacora  blist = new estructuras.Bitacora();
            webDesktopEntities context = null;
            string strErrorL = "REGISTRO BITACORA " + pUsuario.Trim();
            try
            {
                context = new webDesktopEntities();
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return blist;
                    }
                }
                else
                    return blist;
                var obj = context.GL_BITACORA.Where(n => n.nId == pnId).FirstOrDefault();
                if (obj != null)
                {
                    blist.cUsuario = obj.cUsuario;
                    blist.cAccion = obj.cAccion;
                    blist.cPantalla = obj.cPantalla;
                    blist.cResultado = obj.cResultado;
                    blist.dFecha = obj.dFecha;
                    blist.nId = obj.nId;
                }
                return blist;
            }
            catch (Exception ex)
            {
                // Exceptions are logged but still answered with the empty result rather than an
                // error code.
                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "REGISTRO BITACORA", strErrorL, ex.Message);
                return blist;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Lists GL_PANTALLA rows as Permiso items for role idRol, which need not be the caller's
        /// own role. tipoL 0 returns the rows that have no GL_PERMISO entry for that role, with
        /// every flag set to 0; any other tipoL returns the rows that do have one, with its flags.
        /// There is no catch, so database errors reach the caller after the finally disposes the
        /// context.
        /// </summary>
        public List<WDServicio.estructuras.Permiso> PermisosList(int idRol, string pUsuario, string pSession, int tipoL)
        {
            List<WDServicio.estructuras.Permiso> Permisolist = new List<WDServicio.estructuras.Permiso>();
            
            webDesktopEntities context = null;

            try
            {
                context = new webDesktopEntities();
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return Permisolist;
                    }
                }
                else
                    return Permisolist;
                // Example: with GL_PANTALLA rows 1, 2 and 3 and role 5 holding a permission on 2
                // only, tipoL 0 returns rows 1 and 3 with zeroed flags, and tipoL 1 returns row 2
                // with its stored flags.
                if (tipoL == 0)
                {                    
                    Permisolist = (from item1 in context.GL_PANTALLA
                                   where !context.GL_PERMISO.Any(p => p.nIdPantalla == item1.nIdPantalla && p.nid_rol == idRol)
                               select new WDServicio.estructuras.Permiso()
                               {
                                   cnombreP = item1.cNombre,
                                   cDescripcion = item1.cDescripcion,
                                   nidPantalla = item1.nIdPantalla,
                                   cNombreT = item1.cNombreT,
                                   cUbicacion= item1.cUbicacion,
                                   cEjeX= item1.cEjeX,
                                   cEjeY= item1.cEjeY,
                                   cImageU= item1.cImageU,
                                   cImageI = item1.cImageI,
                                   cHeight = item1.cHeight,
                                   cWidth = item1.cWidth,
                                   cVFrHeight = item1.cVFrHeight,
                                   vLeft = item1.cVleft,
                                   vTop = item1.cVtop,
                                   cDireccion = item1.cDireccion,
                                   nLeer = 0,
                                   nModificar = 0,
                                   nBorrar = 0,
                                   nGuardar = 0,
                                   nAdministra=0
                               }).ToList();
                }
                else
                {
                    // Inner join: a GL_PERMISO row whose nIdPantalla has no GL_PANTALLA row is
                    // left out, and if several permission rows exist for the same screen and role,
                    // that screen appears once per row.
                    Permisolist = ((from item2 in context.GL_PERMISO
                                   join item3 in context.GL_PANTALLA on item2.nIdPantalla equals item3.nIdPantalla
                                   where item2.nid_rol == idRol
                                     select new { item2, item3 })
                               .Select(par => new WDServicio.estructuras.Permiso()
                               {
                                   cnombreP = par.item3.cNombre,
                                   cDescripcion = par.item3.cDescripcion,
                                   nidPantalla = par.item3.nIdPantalla,
                                   cNombreT = par.item3.cNombreT,
                                   cUbicacion = par.item3.cUbicacion,
                                   cEjeX = par.item3.cEjeX,
                                   cEjeY = par.item3.cEjeY,
                                   cImageU = par.item3.cImageU,
                                   cImageI = par.item3.cImageI,
                                   cHeight = par.item3.cHeight,
                                   cWidth = par.item3.cWidth,
                                   cVFrHeight = par.item3.cVFrHeight,
                                   vLeft = par.item3.cVleft,
                                   vTop = par.item3.cVtop,
                                   cDireccion = par.item3.cDireccion,
                                   nLeer = par.item2.nleer,
                                   nModificar = par.item2.nmodificar,
                                   nBorrar = par.item2.nBorrar,
                                   nGuardar = par.item2.nguardar,
                                   nAdministra = par.item2.nAdministra
                               })).ToList();
                    
                }
                return Permisolist;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts, updates or deletes the GL_PERMISO row for the pair (pidPantalla, pidRol);
        /// pAccion follows the same 0, 1 or other scheme as crearModifRol. The flag values are
        /// stored as given, with no range check.
        /// </summary>
        public int crearModifPermiso(int pidPantalla, int pidRol, int pleer, int pguardar, int pmodificar, int pborrar,int pAdmin, int pAccion, string pUsuario, string pSession)
        {
            string strErrorL = "";
            webDesktopEntities context = null;
            try
            {

                strErrorL = (pAccion == 0 ? "insert" : (pAccion == 1 ? "update" : "delete")) +" PERMISO " + pidPantalla.ToString().Trim()+","+pidRol.ToString().Trim() + "," + pleer.ToString().Trim() + "," + pguardar.ToString().Trim() + "," + pmodificar.ToString().Trim() + "," + pborrar.ToString().Trim() + "," + pAdmin.ToString().Trim();
                context = new webDesktopEntities();
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return Estados.SessionInvalida; //sesion invalida
                    }
                }
                else
                    return Estados.UsuarioIncorrecto; //no existe usuario

                // Insert does not look for an existing row with the same pair, so a repeated
                // insert can add a second row unless the database rejects it; update and delete
                // act only on the first match.
                if (pAccion == 0) //insertar registro
                {
                    GL_PERMISO perm = new GL_PERMISO();
                    perm.nIdPantalla = pidPantalla ;
                    perm.nid_rol = pidRol;
                    perm.nleer = pleer;
                    perm.nguardar = pguardar;
                    perm.nmodificar = pmodificar;
                    perm.nBorrar = pborrar;
                    perm.nAdministra = pAdmin;
                    context.GL_PERMISO.Add(perm);
                    context.SaveChanges();
                    
                    funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "permiso", strErrorL + " " + pUsuario.Trim(), "CORRECTO");
                    return Estados.Success;
                }
                else if (pAccion == 1)//actualizar
                {
                    GL_PERMISO perm = (from n in context.GL_PERMISO
                                       where n.nIdPantalla == pidPantalla && n.nid_rol == pidRol
                                       select n).FirstOrDefault();
                    if (perm != null)
                    {
                        perm.nleer = pleer;
                        perm.nguardar = pguardar;
                        perm.nmodificar = pmodificar;
                        perm.nBorrar = pborrar;
                        perm.nAdministra = pAdmin;
                        context.SaveChanges();
                        
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "permiso", strErrorL + " " + pUsuario.Trim(), "CORRECTO");
                        return Estados.Success;
                    }
                    return Estados.NoExistenDatos;//no existe permiso
                }
                else //eliminar
                {
                    GL_PERMISO perm = (from n in context.GL_PERMISO
                                       where n.nIdPantalla == pidPantalla && n.nid_rol == pidRol
                                       select n).FirstOrDefault();
                    if (perm != null)
                    {
                        context.GL_PERMISO.Remove(perm);
                        context.SaveChanges();
                        
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "permiso", strErrorL + " " + pUsuario.Trim(), "CORRECTO");
                        return Estados.Success;
                    }
                    return Estados.NoExistenDatos;
                }
            }
            catch (Exception ex)
            {
                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "permiso", strErrorL + pUsuario.Trim(), ex.Message);
                return Estados.Error;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Checks a token without changing anything: Success when the stored cSessionId is
        /// non-blank and equals pSession after trimming, SessionInvalida when it is blank or
        /// differs, UsuarioIncorrecto for an unknown user, and Error on an exception, the only
        /// outcome that is logged.
        /// </summary>
        public int validaSession(string pUsuario, string pSession)
        {
            webDesktopEntities context = null;
            // Built outside the try, so a null pUsuario throws to the caller.
            string strErrorL = "VALIDAR SESSION " + pUsuario.Trim();
            try
            {
                context = new webDesktopEntities();
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() == "")
                        return Estados.SessionInvalida; 
                    if (usu.cSessionId.Trim() != pSession.Trim())
                    {
                        return Estados.SessionInvalida; 
                    }
                    else
                        return Estados.Success;
                }
                else
                    return Estados.UsuarioIncorrecto;
            }
            catch (Exception ex)
            {
                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "validar sesion", strErrorL, ex.Message);
                return Estados.Error;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Ends a session by blanking the stored token after the same check the other methods use;
        /// the blank value then fails every session check until ingresarSistema issues a new token.
        /// Each outcome, failed or not, is logged.
        /// </summary>
        public int cerrarSession(string pUsuario, string pSession)
        {
            webDesktopEntities context = null;
            string strErrorL = "CERRAR SESSION " + pUsuario.Trim();
            try
            {
                context = new webDesktopEntities();
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {                        
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "cerrar sesion", strErrorL, "NO SE PUEDO CERRAR SESION, LA SESION NO EXISTE");
                        return Estados.SessionInvalida; //sesion invalida
                    }
                    else
                    { 
                        // An empty string rather than null, so the Trim calls in later session
                        // checks still have a value to work on.
                        usu.cSessionId ="";
                        context.SaveChanges();                        
                        funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "cerrar sesion", strErrorL, "CORRECTO");
                        return Estados.Success; 
                    }
                }
                else
                {                    
                    funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "cerrar sesion", strErrorL, "NO SE PUEDO CERRAR SESION, EL USUARIO NO EXISTE");
                    return Estados.UsuarioIncorrecto; 

                }
            }
            catch (Exception ex)
            {
                funciones.Bitacora.registraBitacora(pUsuario, DateTime.Now, "cerrar sesion", strErrorL, ex.Message);
                return Estados.Error;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns every GL_USUARIO row joined to its GL_ROL description, ordered by cUsuario, or
        /// an empty list when the session check fails. Users whose nid_rol matches no role are left
        /// out by the inner join. Password hashes and session ids are not copied into the result.
        /// </summary>
        public List<WDServicio.estructuras.Usuario> UsuariosList(string pUsuario, string pSession)
        {
            List<WDServicio.estructuras.Usuario> Usuariolist = new List<WDServicio.estructuras.Usuario>();
            webDesktopEntities context = null;
            // The context is created before the try, so a constructor failure needs no disposal;
            // there is no catch, so query errors reach the caller after the finally.
            context = new webDesktopEntities();
            try
            {                
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return Usuariolist;
                    }
                }
                else
                    return Usuariolist;
                
                var  list = ((from item1 in context.GL_USUARIO
                               join item2 in context.GL_ROL on item1.nid_rol equals item2.nid_rol
                              orderby item1.cUsuario
                               select new  { item1, item2 })
                              .Select(par => new WDServicio.estructuras.Usuario()
                              {
                                  cUsuario = par.item1.cUsuario,
                                  cNombre = par.item1.cNombre,
                                  dFechaCambio = par.item1.dFechaCambio,
                                  nActivo = par.item1.nActivo,
                                  nidrol = par.item1.nid_rol,
                                  cDesRol = par.item2.cDescripcion,
                                  cEmail = par.item1.cEmail,
                                  cLActive= par.item1.cLActive
                              })).ToList();
                if (list != null)
                    Usuariolist = list;
                return Usuariolist;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns all roles as Rol items ordered by description, or an empty list when the session
        /// check fails; errors reach the caller.
        /// </summary>
        public List<WDServicio.estructuras.Rol> RolesList(string pUsuario, string pSession)
        {
            List<WDServicio.estructuras.Rol> Rollist = new List<WDServicio.estructuras.Rol>();
            webDesktopEntities context = null;
            context = new webDesktopEntities();
            try
            {
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return Rollist;
                    }
                }
                else
                    return Rollist;
                var list = (from RolesObj in context.GL_ROL
                            orderby RolesObj.cDescripcion
                            select new Rol()
                            {
                                nIdRol = RolesObj.nid_rol,
                                cDescripcion = RolesObj.cDescripcion
                            }).ToList();
                if (list != null)
                    Rollist = list;
                return Rollist;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns all GL_PANTALLA rows ordered by cNombre with every column copied, mapping cVleft
        /// and cVtop to vLeft and vTop; an empty list means either no rows or a failed session
        /// check.
        /// </summary>
        public List<WDServicio.estructuras.Pantalla> PantallasList(string pUsuario, string pSession)
        {
            List<WDServicio.estructuras.Pantalla> PantallasList = new List<WDServicio.estructuras.Pantalla>();
            webDesktopEntities context = null;
            context = new webDesktopEntities();
            try
            {
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return PantallasList;
                    }
                }
                else
                    return PantallasList;
                var list = (from PantallasObj in context.GL_PANTALLA
                            orderby PantallasObj.cNombre
                            select new Pantalla()
                            {
                                nidPantalla = PantallasObj.nIdPantalla,
                                cDescripcion = PantallasObj.cDescripcion,
                                cNombre = PantallasObj.cNombre,
                                cNombreT = PantallasObj.cNombreT,
                                cUbicacion = PantallasObj.cUbicacion,
                                cEjeX = PantallasObj.cEjeX,
                                cEjeY = PantallasObj.cEjeY,
                                cImageU = PantallasObj.cImageU,
                                cImageI = PantallasObj.cImageI,
                                cHeight = PantallasObj.cHeight,
                                cWidth = PantallasObj.cWidth,
                                cVFrHeight = PantallasObj.cVFrHeight,
                                vLeft = PantallasObj.cVleft,
                                vTop = PantallasObj.cVtop,
                                cDireccion=PantallasObj.cDireccion
                            }).ToList();
                if (list != null)
                    PantallasList = list;
                return PantallasList;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        public List<WDServicio.estructuras.Bitacora> BitacoraList(string pUsuario,string pSession,DateTime pFechaI, DateTime pFechaF, string pUsuarioB)
        {
            List<WDServicio.estructuras.Bitacora> Bitacoralist = new List<WDServicio.estructuras.Bitacora>();
            webDesktopEntities context = null;
            context = new webDesktopEntities();
            try
            {
                GL_USUARIO usu = context.GL_USUARIO.Where(n => n.cUsuario == pUsuario).FirstOrDefault();
                if (usu != null)
                {
                    if (usu.cSessionId.Trim() != pSession.Trim() || usu.cSessionId.Trim() == "")
                    {
                        return Bitacoralist;
                    }
                }
                else
                    return Bitacoralist;
                var list = (from item1 in context.GL_BITACORA
                            where ( ((pUsuarioB.Trim()!="TODOS") ? (item1.cUsuario == pUsuarioB) : true) 
                            && item1.dFecha >= pFechaI && item1.dFecha <= pFechaF)
                            orderby item1.nId descending
                            select new estructuras.Bitacora
                            {
                                nId = item1.nId,
                                cUsuario = item1.cUsuario,
                                dFecha = item1.dFecha,
                                cPantalla = item1.cPantalla,
                                cAccion = item1.cAccion,
                                cResultado = item1.cResultado
                            }).ToList();
                if (list != null)
                    Bitacoralist = list;
                return Bitacoralist;
            }
            finally
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the persona it receives unchanged.
        /// </summary>
        public persona prueba(persona p)
        {return p;}

        /// <summary>
        /// Returns a newly constructed persona; neither this method nor prueba touches the database
        /// or checks a session.
        /// </summary>
        public persona getpersona()
        {
            persona p = new persona ();
            return p;
        }
       
        #endregion
    }
}
