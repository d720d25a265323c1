// Stand-in for the Google.Cloud.RecaptchaEnterprise.V1 package (Google's reCAPTCHA Enterprise client,
// not served here): the client, its builder and the project name. The client sends the request as
// protobuf bytes to the service (endpoint from the builder, Google's by default) and reads the
// Assessment it answers, as the real client does over the wire.
using System;
using System.IO;
using System.Net;
using Google.Protobuf;

namespace Google.Cloud.RecaptchaEnterprise.V1
{
    public sealed class ProjectName
    {
        public ProjectName(string projectId)
        {
            ProjectId = projectId;
        }

        public string ProjectId { get; }

        public static ProjectName Parse(string projectName)
        {
            var partes = projectName.Split('/');
            if (partes.Length != 2 || partes[0] != "projects") throw new ArgumentException("Invalid resource name: " + projectName, nameof(projectName));
            return new ProjectName(partes[1]);
        }

        public override string ToString() => "projects/" + ProjectId;
    }

    public sealed class RecaptchaEnterpriseServiceClientBuilder
    {
        public string Endpoint { get; set; }

        public RecaptchaEnterpriseServiceClient Build() => new RecaptchaEnterpriseServiceClient(Endpoint ?? RecaptchaEnterpriseServiceClient.DefaultEndpoint);
    }

    public sealed class RecaptchaEnterpriseServiceClient
    {
        public const string DefaultEndpoint = "recaptchaenterprise.googleapis.com:443";
        private readonly string _endpoint;

        internal RecaptchaEnterpriseServiceClient(string endpoint)
        {
            _endpoint = endpoint.Contains("://") ? endpoint.TrimEnd('/') : "https://" + endpoint;
        }

        public static RecaptchaEnterpriseServiceClient Create() => new RecaptchaEnterpriseServiceClientBuilder().Build();

        public Assessment CreateAssessment(CreateAssessmentRequest request)
        {
            var peticion = (HttpWebRequest)WebRequest.Create(_endpoint + "/v1/" + request.Parent + "/assessments");
            peticion.Method = "POST";
            peticion.ContentType = "application/x-protobuf";
            var cuerpo = request.Assessment.ToByteArray();
            using (var salida = peticion.GetRequestStream())
            {
                salida.Write(cuerpo, 0, cuerpo.Length);
            }
            using (var respuesta = peticion.GetResponse())
            using (var entrada = new MemoryStream())
            {
                respuesta.GetResponseStream().CopyTo(entrada);
                return Assessment.Parser.ParseFrom(entrada.ToArray());
            }
        }
    }
}
