// Stand-in for RazorEngine (not served here): templates parsed with Microsoft.AspNet.Razor's parser and
// compiled with CodeDom (Mono's C# compiler), with @model, @using and @functions; run with their model.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Razor;
using System.Web.Razor.Generator;
using RazorEngine.Configuration;

namespace RazorEngine.Configuration
{
    public class TemplateServiceConfiguration
    {
        public Templating.ITemplateManager TemplateManager { get; set; }
        public Templating.ICachingProvider CachingProvider { get; set; }
        public bool DisableTempFileLocking { get; set; }
    }
}

namespace RazorEngine.Templating
{
    public interface ITemplateManager
    {
        string Resolve(string name);
    }

    public class DelegateTemplateManager : ITemplateManager
    {
        private readonly Func<string, string> _resolver;

        public DelegateTemplateManager(Func<string, string> resolver)
        {
            _resolver = resolver;
        }

        public string Resolve(string name) => _resolver(name);
    }

    public interface ICachingProvider
    {
        bool TryRetrieve(string key, out Type template);
        void Cache(string key, Type template);
    }

    // Plantillas compiladas por nombre, tipo de modelo y texto
    public class DefaultCachingProvider : ICachingProvider
    {
        private readonly Dictionary<string, Type> _cache = new Dictionary<string, Type>();

        /// <summary>
        /// The cleanup callback is ignored here, while RazorEngine's provider hands it the
        /// temporary files it creates so they can be deleted later.
        /// </summary>
        public DefaultCachingProvider(Action<string> registerForCleanup)
        {
        }

        public bool TryRetrieve(string key, out Type template) => _cache.TryGetValue(key, out template);

        public void Cache(string key, Type template) => _cache[key] = template;
    }

    public interface IRazorEngineService : IDisposable
    {
        string RunCompile(string name, Type modelType, object model);
    }

    public static class RazorEngineService
    {
        public static IRazorEngineService Create(TemplateServiceConfiguration config) => new RazorEngineServiceImpl(config);
    }

    public abstract class TemplateBase<T>
    {
        private readonly StringBuilder _salida = new StringBuilder();

        public T Model { get; set; }

        public abstract void Execute();

        public void Write(object value) => WriteTo(null, value);

        public void WriteLiteral(string literal) => _salida.Append(literal);

        public void WriteTo(TextWriter writer, object value)
        {
            var texto = value is IHtmlString html ? html.ToHtmlString() : HttpUtility.HtmlEncode(Convert.ToString(value));
            if (writer == null) _salida.Append(texto); else writer.Write(texto);
        }

        public void WriteLiteralTo(TextWriter writer, string literal) => writer.Write(literal);

        public void WriteAttribute(string name, Tuple<string, int> prefix, Tuple<string, int> suffix, params object[] values)
        {
            WriteLiteral(prefix.Item1);
            foreach (dynamic valor in values)
            {
                WriteLiteral(valor.Item1.Item1);
                if (valor.Item3) WriteLiteral(Convert.ToString(valor.Item2.Item1)); else Write(valor.Item2.Item1);
            }
            WriteLiteral(suffix.Item1);
        }

        public override string ToString() => _salida.ToString();
    }

    internal sealed class RazorEngineServiceImpl : IRazorEngineService
    {
        private readonly TemplateServiceConfiguration _config;

        public RazorEngineServiceImpl(TemplateServiceConfiguration config)
        {
            _config = config;
        }

        public string RunCompile(string name, Type modelType, object model)
        {
            var texto = _config.TemplateManager.Resolve(name);
            // The key includes the template text, so a changed template under the same name is
            // compiled anew; RazorEngine keys its cache by name and model type and keeps serving
            // the first compilation.
            var clave = name + "|" + modelType?.FullName + "|" + texto;
            // With no CachingProvider set, each call gets a new empty cache and compiles again;
            // RazorEngine's configuration supplies a DefaultCachingProvider by default.
            var cache = _config.CachingProvider ?? new DefaultCachingProvider(null);
            if (!cache.TryRetrieve(clave, out var tipo))
            {
                tipo = Compilar(texto, modelType);
                cache.Cache(clave, tipo);
            }
            dynamic plantilla = Activator.CreateInstance(tipo);
            if (model != null) plantilla.Model = (dynamic)model;
            plantilla.Execute();
            return plantilla.ToString();
        }

        // Nada que liberar: los tipos compilados quedan en el CachingProvider de la configuración
        public void Dispose()
        {
        }

        private static Type Compilar(string texto, Type modelType)
        {
            // @model no es parte de Razor: da el tipo del modelo de la clase base
            var modelo = modelType?.FullName.Replace('+', '.') ?? "dynamic";
            texto = Regex.Replace(texto, @"^\s*@model\s+([\w\.<>, \[\]]+?)\s*$", m => { modelo = m.Groups[1].Value; return ""; }, RegexOptions.Multiline);
            var host = new RazorEngineHost(new CSharpRazorCodeLanguage())
            {
                DefaultBaseClass = "RazorEngine.Templating.TemplateBase<" + modelo + ">",
                DefaultNamespace = "RazorEngine.Dynamic",
                DefaultClassName = "Plantilla",
                GeneratedClassContext = new GeneratedClassContext("Execute", "Write", "WriteLiteral", "WriteTo", "WriteLiteralTo", null, null),
            };
            foreach (var ns in new[] { "System", "System.Collections.Generic", "System.Linq" }) host.NamespaceImports.Add(ns);
            var generado = new RazorTemplateEngine(host).GenerateCode(new StringReader(texto));
            if (!generado.Success)
            {
                throw new InvalidOperationException(string.Join("; ", generado.ParserErrors.Select(e => e.Message + " (" + e.Location + ")")));
            }
            var parametros = new CompilerParameters { GenerateInMemory = true };
            parametros.ReferencedAssemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)).GroupBy(a => a.GetName().Name).Select(g => g.First().Location).ToArray());
            using (var proveedor = CodeDomProvider.CreateProvider("CSharp"))
            {
                var resultado = proveedor.CompileAssemblyFromDom(parametros, generado.GeneratedCode);
                var errores = resultado.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ErrorText + " (" + e.Line + ")").ToList();
                if (errores.Count > 0) throw new InvalidOperationException(string.Join("; ", errores));
                return resultado.CompiledAssembly.GetType("RazorEngine.Dynamic.Plantilla");
            }
        }
    }
}
