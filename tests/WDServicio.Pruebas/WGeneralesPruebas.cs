/*
 * xUnit tests that call WGenerales in-process against a real database, one service area per test.
 * xUnit builds a new class instance per test, so the constructor sets the admin password and logs
 * in each time, and the stored session is replaced with a fresh one. Data persists between tests,
 * so every test creates users, roles and screens under names of its own. Creating a name that
 * already exists returns DatosDuplicados and fails the helper assertions, so the database must be
 * reset before the tests are rerun. Helpers create users and screens through the service, and
 * leerUsuario reads stored rows directly to check hashes and sessions.
 */
using System;
using System.IO;
using System.Linq;
using wcfWD;
using WDServicio.estructuras;
using Xunit;

namespace WDServicio.Pruebas
{
    //Un trabajo de WGenerales por prueba, y las reglas en que descansan; base webdesktop_pruebas
    public class WGeneralesPruebas
    {
        private const string ClaveAdmin = "ClaveAdmin1";
        /// <summary>
        /// Called as a plain object, not through WCF, so arguments and results are not serialized.
        /// </summary>
        private readonly IWGenerales servicio = new WGenerales();
        private readonly string sesion;

        /// <summary>
        /// Only the first run finds a blank admin password. Later runs get a non-success code here,
        /// which is ignored on purpose, and the login below still works with ClaveAdmin.
        /// </summary>
        public WGeneralesPruebas()
        {
            //la primera vez el admin fija su contraseña (en blanco en la base nueva)
            servicio.actualizaContrasena("admin", "", ClaveAdmin);
            sesion = servicio.ingresarSistema("admin", ClaveAdmin, 0).cSession;
        }

        /// <summary>
        /// Creates the user with role 1, active, and action 0. The password is left blank at
        /// creation and set afterwards with "" as the old password, which matches the blank stored
        /// value.
        /// </summary>
        private void crearUsuario(string pUsuario, string pActive, string pClave)
        {
            Assert.Equal(1, servicio.crearModifUsuario(pUsuario, "NOMBRE " + pUsuario, "", 1, 1, "", pActive, "admin", 0, "admin", sesion));
            // With pClave "", the password stays blank, and login then reports ContrasenaVencida,
            // as seen below.
            if (pClave != "")
                Assert.Equal(1, servicio.actualizaContrasena(pUsuario, "", pClave));
        }

        /// <summary>
        /// Reads through a separate context so the test sees what was actually stored. Single
        /// throws unless exactly one row matches.
        /// </summary>
        private static GL_USUARIO leerUsuario(string pUsuario)
        {
            using (var context = new webDesktopEntities())
                return context.GL_USUARIO.Single(n => n.cUsuario == pUsuario);
        }

        /// <summary>
        /// Create does not return the new id, so it is looked up by name. The name must be unique
        /// for Single to succeed.
        /// </summary>
        private int crearPantalla(string pNombre)
        {
            // The arguments are in contract order: "40" is pLeft and "50" is pTop, which come back
            // as vLeft and vTop.
            Assert.Equal(1, servicio.crearModifPantalla(0, pNombre, "DESC", "TITULO", "UBIC", "1", "2", "u.png", "i.png", "10", "20", "30", "40", "50", "/dir", 0, "admin", sesion));
            return servicio.PantallasList("admin", sesion).Single(n => n.cNombre == pNombre).nidPantalla;
        }

        [Fact]
        public void IngresoConContrasenaDeBase()
        {
            crearUsuario("ingreso", "N", "");
            Assert.Equal(Estados.ContrasenaVencida, servicio.ingresarSistema("ingreso", "", 0).nRespuesta);
            Assert.Equal(1, servicio.actualizaContrasena("ingreso", "", "Clave1"));

            login l = servicio.ingresarSistema("ingreso", "Clave1", 0);
            Assert.Equal(Estados.Success, l.nRespuesta);
            // Session codes are 10 characters long, and the same value is saved in the user's
            // cSessionId.
            Assert.Equal(10, l.cSession.Length);
            Assert.Equal("NOMBRE ingreso", l.cnomUsuario);
            Assert.Equal(1, l.idRol);
            Assert.Equal(l.cSession, leerUsuario("ingreso").cSessionId);
        }

        [Fact]
        public void IngresoRespuestas()
        {
            // An unknown user is reported before any password check.
            Assert.Equal(Estados.UsuarioIncorrecto, servicio.ingresarSistema("noexiste", "x", 0).nRespuesta);

            crearUsuario("reglas", "N", "Clave1");
            Assert.Equal(Estados.ContrasenaIncorrecta, servicio.ingresarSistema("reglas", "Otra", 0).nRespuesta);
            // The password is correct, but ptipo 1 is refused because the user was created with
            // cLActive "N".
            Assert.Equal(Estados.LogActiveNoAutorizado, servicio.ingresarSistema("reglas", "Clave1", 1).nRespuesta);
            using (var context = new webDesktopEntities())
            {
                // Back-dating the change date by 21 days is enough to make the stored password
                // count as expired.
                context.GL_USUARIO.Single(n => n.cUsuario == "reglas").dFechaCambio = DateTime.Now.AddDays(-21);
                context.SaveChanges();
            }
            Assert.Equal(Estados.ContrasenaVencida, servicio.ingresarSistema("reglas", "Clave1", 0).nRespuesta);

            Assert.Equal(1, servicio.crearModifUsuario("reglas", "NOMBRE", "", 1, 0, "", "N", "admin", 1, "admin", sesion));
            // Deactivating through action 1 with pactivo 0 gives UsuarioInactivo, even though the
            // change date is still back-dated.
            Assert.Equal(Estados.UsuarioInactivo, servicio.ingresarSistema("reglas", "Clave1", 0).nRespuesta);

            crearUsuario("soload", "S", "Clave1");
            // The reverse case: a user with cLActive "S" may not use password login (ptipo 0).
            Assert.Equal(Estados.LogPassNoAutorizado, servicio.ingresarSistema("soload", "Clave1", 0).nRespuesta);
        }

        [Fact]
        public void IngresoPorActiveDirectory()
        {
            // The domain check reads the file named by the CuentasDominio setting, so the test
            // configuration must point at dominio.txt. Each line holds user:password.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dominio.txt"), "dominio1:ClaveAD\n");
            crearUsuario("dominio1", "S", "");

            login l = servicio.ingresarSistema("dominio1", "ClaveAD", 1);
            Assert.Equal(Estados.Success, l.nRespuesta);
            Assert.Equal(10, l.cSession.Length);
            // The domain path reports a wrong password with the same code as the password path.
            Assert.Equal(Estados.ContrasenaIncorrecta, servicio.ingresarSistema("dominio1", "Otra", 1).nRespuesta);
        }

        [Fact]
        public void CambioDeContrasena()
        {
            crearUsuario("cambio", "N", "Clave1");
            GL_USUARIO usu = leerUsuario("cambio");
            // Only a hash is stored, and setting the password also stamps dFechaCambio with the
            // current date.
            Assert.True(new HashEncript().VerifyHash("Clave1", usu.cContrasena));
            Assert.Equal(DateTime.Today, usu.dFechaCambio.Date);

            Assert.Equal(Estados.VerificaContIncorrecta, servicio.actualizaContrasena("cambio", "Otra", "Clave2"));
            // Reusing the current password is refused, even when the old password is correct.
            Assert.Equal(Estados.ContrasenaIgual, servicio.actualizaContrasena("cambio", "Clave1", "Clave1"));
            Assert.Equal(Estados.Success, servicio.actualizaContrasena("cambio", "Clave1", "Clave2"));
            Assert.Equal(Estados.Success, servicio.ingresarSistema("cambio", "Clave2", 0).nRespuesta);
            Assert.Equal(Estados.UsuarioIncorrecto, servicio.actualizaContrasena("noexiste", "", "Clave1"));
        }

        [Fact]
        public void Sesiones()
        {
            crearUsuario("sesion", "N", "Clave1");
            // A user who has never logged in has a blank session, and "" does not validate.
            Assert.Equal(Estados.SessionInvalida, servicio.validaSession("sesion", ""));
            string s = servicio.ingresarSistema("sesion", "Clave1", 0).cSession;

            Assert.Equal(Estados.Success, servicio.validaSession("sesion", s));
            Assert.Equal(Estados.SessionInvalida, servicio.validaSession("sesion", "OTRASESION"));
            // A close with the wrong session is refused and leaves the session open, so the next
            // close succeeds.
            Assert.Equal(Estados.SessionInvalida, servicio.cerrarSession("sesion", "OTRASESION"));
            Assert.Equal(Estados.Success, servicio.cerrarSession("sesion", s));
            Assert.Equal(Estados.SessionInvalida, servicio.validaSession("sesion", s));
            // After closing, the same session fails both validation and a second close.
            Assert.Equal(Estados.SessionInvalida, servicio.cerrarSession("sesion", s));
            // The user is looked up first, so an unknown user gets UsuarioIncorrecto even with a
            // valid session of another user.
            Assert.Equal(Estados.UsuarioIncorrecto, servicio.validaSession("noexiste", s));
            Assert.Equal(Estados.UsuarioIncorrecto, servicio.cerrarSession("noexiste", s));
        }

        [Fact]
        public void Usuarios()
        {
            crearUsuario("usuario1", "N", "Clave1");
            Assert.Equal(Estados.DatosDuplicados, servicio.crearModifUsuario("usuario1", "X", "", 1, 1, "", "N", "admin", 0, "admin", sesion));

            // Modify updates the name and email but ignores the password argument: the stored
            // password stays blank.
            Assert.Equal(1, servicio.crearModifUsuario("usuario1", "NUEVO NOMBRE", "si", 1, 1, "u1@correo", "N", "admin", 1, "admin", sesion));
            Assert.Equal("", leerUsuario("usuario1").cContrasena);
            Usuario u = servicio.UsuariosList("admin", sesion).Single(n => n.cUsuario == "usuario1");
            Assert.Equal("NUEVO NOMBRE", u.cNombre);
            Assert.Equal("u1@correo", u.cEmail);
            // cDesRol is the description of role 1, joined in from GL_ROL.
            Assert.Equal("ADMINISTRADOR", u.cDesRol);

            // Modifying a user that does not exist returns NoExistenDatos instead of creating it.
            Assert.Equal(Estados.NoExistenDatos, servicio.crearModifUsuario("noexiste", "X", "", 1, 1, "", "N", "admin", 1, "admin", sesion));
        }

        [Fact]
        public void Roles()
        {
            // Id 0 with action 0 creates the role. The new id is then found by its description.
            Assert.Equal(1, servicio.crearModifRol(0, "ROL PRUEBA", 0, "admin", sesion));
            int id = servicio.RolesList("admin", sesion).Single(n => n.cDescripcion == "ROL PRUEBA").nIdRol;

            Assert.Equal(1, servicio.crearModifRol(id, "ROL CAMBIADO", 1, "admin", sesion));
            Assert.Contains(servicio.RolesList("admin", sesion), n => n.nIdRol == id && n.cDescripcion == "ROL CAMBIADO");
            Assert.Equal(1, servicio.crearModifRol(id, "ROL CAMBIADO", 2, "admin", sesion));
            Assert.DoesNotContain(servicio.RolesList("admin", sesion), n => n.nIdRol == id);

            // After the delete, both modify and delete of that id report NoExistenDatos.
            Assert.Equal(Estados.NoExistenDatos, servicio.crearModifRol(id, "X", 1, "admin", sesion));
            Assert.Equal(Estados.NoExistenDatos, servicio.crearModifRol(id, "X", 2, "admin", sesion));
        }

        [Fact]
        public void Pantallas()
        {
            int id = crearPantalla("PANTALLA1");
            Pantalla p = servicio.PantallasList("admin", sesion).Single(n => n.nidPantalla == id);
            Assert.Equal("DESC", p.cDescripcion);
            Assert.Equal("40", p.vLeft);
            Assert.Equal("50", p.vTop);
            Assert.Equal("/dir", p.cDireccion);

            Assert.Equal(1, servicio.crearModifPantalla(id, "PANTALLA1", "OTRA", "T", "U", "1", "2", "u", "i", "1", "2", "3", "4", "5", "/d", 1, "admin", sesion));
            Assert.Equal("OTRA", servicio.PantallasList("admin", sesion).Single(n => n.nidPantalla == id).cDescripcion);
            // On delete only the id is used, so every other field can be blank.
            Assert.Equal(1, servicio.crearModifPantalla(id, "", "", "", "", "", "", "", "", "", "", "", "", "", "", 2, "admin", sesion));
            Assert.DoesNotContain(servicio.PantallasList("admin", sesion), n => n.nidPantalla == id);
            Assert.Equal(Estados.NoExistenDatos, servicio.crearModifPantalla(id, "", "", "", "", "", "", "", "", "", "", "", "", "", "", 1, "admin", sesion));
            Assert.Equal(Estados.NoExistenDatos, servicio.crearModifPantalla(id, "", "", "", "", "", "", "", "", "", "", "", "", "", "", 2, "admin", sesion));
        }

        [Fact]
        public void Permisos()
        {
            Assert.Equal(1, servicio.crearModifRol(0, "ROL PERMISOS", 0, "admin", sesion));
            int rol = servicio.RolesList("admin", sesion).Single(n => n.cDescripcion == "ROL PERMISOS").nIdRol;
            int pant = crearPantalla("PANTALLA PERMISOS");
            // A new screen appears among the screens with no permission for a fresh role, and that
            // role holds no permissions yet.
            Assert.Contains(servicio.PermisosList(rol, "admin", sesion, 0), n => n.nidPantalla == pant);
            Assert.Empty(servicio.PermisosList(rol, "admin", sesion, 1));

            // The flags are leer 1, guardar 0, modificar 1, borrar 0, admin 1, and the last 0 is
            // the action (create).
            Assert.Equal(1, servicio.crearModifPermiso(pant, rol, 1, 0, 1, 0, 1, 0, "admin", sesion));
            // Once granted, the screen leaves the tipoL 0 list and shows up in tipoL 1, with its
            // name in cnombreP.
            Assert.DoesNotContain(servicio.PermisosList(rol, "admin", sesion, 0), n => n.nidPantalla == pant);
            Permiso p = servicio.PermisosList(rol, "admin", sesion, 1).Single();
            Assert.Equal(new[] { pant, 1, 0, 1, 0, 1 }, new[] { p.nidPantalla, p.nLeer, p.nGuardar, p.nModificar, p.nBorrar, p.nAdministra });
            Assert.Equal("PANTALLA PERMISOS", p.cnombreP);

            // The trailing 1 makes this a modify, which rewrites all the flags (guardar becomes
            // 1).
            Assert.Equal(1, servicio.crearModifPermiso(pant, rol, 0, 1, 0, 1, 0, 1, "admin", sesion));
            Assert.Equal(1, servicio.PermisosList(rol, "admin", sesion, 1).Single().nGuardar);
            Assert.Equal(1, servicio.crearModifPermiso(pant, rol, 0, 0, 0, 0, 0, 2, "admin", sesion));
            Assert.Empty(servicio.PermisosList(rol, "admin", sesion, 1));
            Assert.Equal(Estados.NoExistenDatos, servicio.crearModifPermiso(pant, rol, 0, 0, 0, 0, 0, 1, "admin", sesion));
            Assert.Equal(Estados.NoExistenDatos, servicio.crearModifPermiso(pant, rol, 0, 0, 0, 0, 0, 2, "admin", sesion));
        }

        [Fact]
        public void ControlDeSesionAdministrativo()
        {
            crearUsuario("sinsesion", "N", "");
            // The three cases are: admin with the wrong session, a user whose stored session is
            // blank passing "", and an unknown user with a valid session. Each administrative
            // operation must return the case's code. Lists come back empty, and Bitacora returns
            // an empty object whose cUsuario is null rather than a null result.
            foreach (var caso in new[] { Tuple.Create("admin", "OTRASESION", Estados.SessionInvalida), Tuple.Create("sinsesion", "", Estados.SessionInvalida), Tuple.Create("noexiste", sesion, Estados.UsuarioIncorrecto) })
            {
                Assert.Equal(caso.Item3, servicio.crearModifRol(0, "R", 0, caso.Item1, caso.Item2));
                Assert.Equal(caso.Item3, servicio.crearModifPantalla(0, "", "", "", "", "", "", "", "", "", "", "", "", "", "", 0, caso.Item1, caso.Item2));
                Assert.Equal(caso.Item3, servicio.crearModifUsuario("nuevo", "", "", 1, 1, "", "N", "admin", 0, caso.Item1, caso.Item2));
                Assert.Equal(caso.Item3, servicio.crearModifPermiso(1, 1, 1, 1, 1, 1, 1, 0, caso.Item1, caso.Item2));
                Assert.Empty(servicio.UsuariosList(caso.Item1, caso.Item2));
                Assert.Empty(servicio.RolesList(caso.Item1, caso.Item2));
                Assert.Empty(servicio.PantallasList(caso.Item1, caso.Item2));
                Assert.Empty(servicio.PermisosList(1, caso.Item1, caso.Item2, 0));
                Assert.Empty(servicio.BitacoraList(caso.Item1, caso.Item2, DateTime.Today, DateTime.Now.AddDays(1), "TODOS"));
                Assert.Null(servicio.Bitacora(1, caso.Item1, caso.Item2).cUsuario);
            }
        }

        [Fact]
        public void Bitacora()
        {
            // A window of one minute on each side of the actions, compared with dFecha.
            DateTime inicio = DateTime.Now.AddMinutes(-1);
            crearUsuario("bitacora", "N", "Clave1");
            servicio.ingresarSistema("bitacora", "Clave1", 0);
            DateTime fin = DateTime.Now.AddMinutes(1);

            // Filtering by "bitacora" must return only that user's rows. Setting up the user
            // leaves a "usuario" entry marked CORRECTO, and logging in leaves a "login" entry
            // naming the user.
            var propias = servicio.BitacoraList("admin", sesion, inicio, fin, "bitacora");
            Assert.All(propias, n => Assert.Equal("bitacora", n.cUsuario));
            Assert.Contains(propias, n => n.cPantalla == "usuario" && n.cResultado == "CORRECTO");
            Assert.Contains(propias, n => n.cPantalla == "login" && n.cAccion == "INGRESO AL SISTEMA USUARIO bitacora");
            Assert.Contains(servicio.BitacoraList("admin", sesion, inicio, fin, "TODOS"), n => n.cUsuario == "admin");
            // Nothing is logged after fin, so a range that starts there is empty.
            Assert.Empty(servicio.BitacoraList("admin", sesion, fin, fin.AddDays(1), "TODOS"));

            // Fetches one entry by nId and must match the listed copy.
            var registro = servicio.Bitacora(propias[0].nId, "admin", sesion);
            Assert.Equal(propias[0].nId, registro.nId);
            Assert.Equal(propias[0].cAccion, registro.cAccion);
        }

        [Fact]
        public void Eco()
        {
            DateTime fecha = new DateTime(2026, 12, 10, 8, 30, 0);
            Assert.Equal(fecha, servicio.ejemplo(fecha));
            persona p = new persona { id = 7, nombre = "ANA" };
            // The same instance comes back only because the call is in-process. Through WCF the
            // result would be a deserialized copy.
            Assert.Same(p, servicio.prueba(p));
            Assert.Equal(0, servicio.getpersona().id);
        }

        [Fact]
        public void VerificaHash()
        {
            HashEncript hash = new HashEncript();
            // The hash must verify its own password and reject any other.
            string valor = hash.ComputeHash("Clave1", null);
            Assert.True(hash.VerifyHash("Clave1", valor));
            Assert.False(hash.VerifyHash("Clave2", valor));
        }
    }
}
