// Stand-in for System.Web.Http.Cors.EnableCorsAttribute (package Microsoft.AspNet.WebApi.Cors, not served here):
// the attribute that marks which origins, headers and methods may call an action.
using System;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            Origins = origins;
            Headers = headers;
            Methods = methods;
        }

        public string Origins { get; }
        public string Headers { get; }
        public string Methods { get; }
    }
}
