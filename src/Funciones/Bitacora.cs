/*
 * Records audit entries in two ways. registraBitacora adds a GL_BITACORA row through the
 * webDesktopEntities context and saves it. The private registraLog appends one text line to
 * WDServicio_log.txt in the application root. Neither method throws: both catch every exception
 * and report the outcome as Estados.Success or Estados.Error, so callers learn of a failure only
 * by checking the returned code.
 */
using System;
using System.Web;
using System.IO;
using System.Web.Hosting;
using wcfWD;

namespace WDServicio.funciones
{
    public static class Bitacora
    {

        //Funciones de Bitacora      
        public static int registraBitacora(string pusuari, DateTime pfecha,
         string ppantalla, string paccion, string presultado)
        {
            try
            {
                using (var context = new wcfWD.webDesktopEntities())
                {
                    //Construye Objeto de guardado 
                    var bdBitacora = new wcfWD.GL_BITACORA();
                    bdBitacora.cUsuario = pusuari;
                    bdBitacora.dFecha = pfecha;
                    bdBitacora.cPantalla = ppantalla;
                    bdBitacora.cAccion = paccion;
                    bdBitacora.cResultado = presultado;
                    //Guarda la la Informacion 
                    context.GL_BITACORA.Add(bdBitacora);
                    // SaveChanges performs the insert; a database failure here is caught below and
                    // becomes Estados.Error.
                    context.SaveChanges();
                }
                return Estados.Success;
            }
            catch (Exception)
            {
                return Estados.Error;
            }

        }
        //Funciones de Bitacora Log      
        private static int registraLog(string pusuari, DateTime pfecha,
         string ppantalla, string paccion, string presultado)
        {
            try
            {
                String logpath = Path.Combine(HostingEnvironment.MapPath("~/"), "WDServicio_log.txt");
                // Line layout, e.g. user "u1", screen "Login", action "Entrar", result "OK" gives
                // "u1: <date>,: Login, Entrar,  OK"; the date text follows the server's current
                // culture.
                string logg = pusuari + ": " + pfecha.ToString() + ",: " +
                    ppantalla + ", " + paccion + ",  " + presultado;
                if (!File.Exists(logpath))
                {
                    // Dispose releases the handle that File.Create leaves open, so the
                    // StreamWriter can open the same path.
                    File.Create(logpath).Dispose();
                    using (TextWriter tw = new StreamWriter(logpath))
                    {
                        tw.WriteLine(logg);
                        tw.Close();
                    }
                }
                else if (File.Exists(logpath))
                {
                    using (TextWriter tw = File.AppendText(logpath))
                    {
                        tw.WriteLine(logg);
                        tw.Close();
                    }

                }
                return Estados.Success;
            }
            catch (Exception)
            {
                return Estados.Error;
            }
        }
    }
}
