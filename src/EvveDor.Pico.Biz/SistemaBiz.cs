/*
 * Business layer over SistemaData and CatalogosData. SQL and stored-procedure calls pass straight
 * through. Trigger code is compiled into an in-memory assembly once per distinct text and then run
 * by reflection. A password reset hashes the key with the lowercased user name. The
 * compiled-trigger cache is static, so every instance shares it for the life of the process.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using EvveDor.Framework;
using EvveDor.Pico.Data;
using EvveDor.Pico.Entities;

namespace EvveDor.Pico.Biz
{
    public class SistemaBiz
    {
        /// <summary>
        /// Keyed by the exact source text, so any edit compiles a new assembly; this class never
        /// removes entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, MethodInfo> disparadores = new ConcurrentDictionary<string, MethodInfo>();

        public Response<DataTable> EjecutarSQL(string sentenciaSQL, params GlobalItem[] parametros)
        {
            return SistemaData.EjecutarSQL(sentenciaSQL, parametros);
        }

        public Response<DataTable> EjecutarSP(string nombreProcedimiento, params GlobalItem[] parametros)
        {
            return SistemaData.EjecutarSP(nombreProcedimiento, parametros);
        }

        public Response<DataTable> EjecutarSP(string nombreProcedimiento, List<GlobalItem> parametros)
        {
            return SistemaData.EjecutarSP(nombreProcedimiento, parametros);
        }

        // Ejecuta el codigo C# de un disparador con "objeto" y "campos" en su alcance; los errores llegan al que llama
        public void EjecutarCodigo(string codigo, string objeto, GlobalItem[] campos)
        {
            // A compile error throws out of GetOrAdd and caches nothing, so the next call compiles
            // again.
            var metodo = disparadores.GetOrAdd(codigo, Compilar);
            try
            {
                metodo.Invoke(null, new object[] { objeto, campos });
            }
            catch (TargetInvocationException ex)
            {
                // Unwraps the reflection wrapper and rethrows the trigger's own exception with its
                // original stack trace.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        private static MethodInfo Compilar(string codigo)
        {
            // The trigger text is pasted as the body of a static void method, so it may use a bare
            // return but not return a value, and its braces must balance.
            string fuente = "using System; using System.Linq; using System.Data; using System.Collections.Generic; using EvveDor.Framework; using EvveDor.Pico.Entities; using EvveDor.Pico.Biz;\n" +
                "public static class Disparador { public static void Ejecutar(string objeto, GlobalItem[] campos) {\n" + codigo + "\n} }";
            var parametros = new CompilerParameters { GenerateInMemory = true };
            // Trigger code can use only these assemblies: System, System.Core, System.Data and
            // those holding GlobalItem, Usuario and SistemaBiz.
            parametros.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", "System.Data.dll",
                typeof(GlobalItem).Assembly.Location, typeof(Usuario).Assembly.Location, typeof(SistemaBiz).Assembly.Location });
            using (var proveedor = CodeDomProvider.CreateProvider("CSharp"))
            {
                var resultado = proveedor.CompileAssemblyFromSource(parametros, fuente);
                var errores = resultado.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ErrorText).ToList();
                if (errores.Count > 0)
                {
                    throw new Exception(string.Join("; ", errores));
                }
                return resultado.CompiledAssembly.GetType("Disparador").GetMethod("Ejecutar");
            }
        }

        public static string EncodePassword(string texto)
        {
            using (var sha = SHA256.Create())
            {
                // SHA-256 of the UTF-8 bytes, returned as 44-character Base64; null hashes like
                // the empty string.
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(texto ?? "")));
            }
        }

        public Response<string> ReestablecerPasswd(Guid usuarioId, string clave)
        {
            var usuario = CatalogosData.Obtener<Usuario>(usuarioId);
            if (!usuario.IsSuccess)
            {
                return new Response<string> { Message = usuario.Message, IsException = usuario.IsException, InnerException = usuario.InnerException };
            }
            if (string.IsNullOrEmpty(clave))
            {
                // An empty key becomes the first 8 hex characters of a new Guid, which the caller
                // gets back in Data.
                clave = Guid.NewGuid().ToString("N").Substring(0, 8);
            }
            // Key abc for user Ana hashes the text abcana; a null Uname adds nothing.
            usuario.Data.Passwd = EncodePassword(clave + (usuario.Data.Uname ?? "").ToLower());
            usuario.Data.FechaModificacion = DateTime.Now;
            var resp = CatalogosData.Actualizar(usuario.Data);
            return new Response<string> { IsSuccess = resp.IsSuccess, IsException = resp.IsException, Message = resp.Message, InnerException = resp.InnerException, Data = resp.IsSuccess ? clave : null };
        }
    }
}
