// Stand-in for the Google.Cloud.RecaptchaEnterprise.V1 package (Google's reCAPTCHA Enterprise client,
// not served here): the file descriptor of the stand-in messages, built at run time through
// Google.Protobuf's own reflection, with Assessment at index 7 as Assessment.cs expects.
using System;
using System.Linq;
using Google.Protobuf;
using Google.Protobuf.Reflection;
using Tipo = Google.Protobuf.Reflection.FieldDescriptorProto.Types.Type;

namespace Google.Cloud.RecaptchaEnterprise.V1
{
    public static class RecaptchaenterpriseReflection
    {
        private const string Paquete = "google.cloud.recaptchaenterprise.v1";

        public static FileDescriptor Descriptor { get; }

        static RecaptchaenterpriseReflection()
        {
            var mensajes = new[]
            {
                Mensaje(typeof(CreateAssessmentRequest), CreateAssessmentRequest.Parser, Campo("parent", 1, Tipo.String), Campo("assessment", 2, Tipo.Message, "Assessment")),
                Mensaje(typeof(Event), Event.Parser, Campo("token", 1, Tipo.String), Campo("site_key", 2, Tipo.String), Campo("user_agent", 3, Tipo.String),
                    Campo("user_ip_address", 4, Tipo.String), Campo("expected_action", 5, Tipo.String)),
                Mensaje(typeof(TokenProperties), TokenProperties.Parser, Campo("valid", 1, Tipo.Bool), Campo("invalid_reason", 2, Tipo.Enum, "TokenProperties.InvalidReason"),
                    Campo("hostname", 4, Tipo.String), Campo("action", 5, Tipo.String)),
                Mensaje(typeof(RiskAnalysis), RiskAnalysis.Parser, Campo("score", 1, Tipo.Float), Campo("reasons", 2, Tipo.Enum, "RiskAnalysis.ClassificationReason", true)),
                Mensaje(typeof(AccountVerificationInfo), AccountVerificationInfo.Parser),
                Mensaje(typeof(AccountDefenderAssessment), AccountDefenderAssessment.Parser),
                Mensaje(typeof(PrivatePasswordLeakVerification), PrivatePasswordLeakVerification.Parser),
                Mensaje(typeof(Assessment), Assessment.Parser, Campo("name", 1, Tipo.String), Campo("event", 2, Tipo.Message, "Event"),
                    Campo("risk_analysis", 3, Tipo.Message, "RiskAnalysis"), Campo("token_properties", 4, Tipo.Message, "TokenProperties"),
                    Campo("account_verification", 5, Tipo.Message, "AccountVerificationInfo"), Campo("account_defender_assessment", 6, Tipo.Message, "AccountDefenderAssessment"),
                    Campo("private_password_leak_verification", 8, Tipo.Message, "PrivatePasswordLeakVerification"),
                    Campo("firewall_policy_assessment", 10, Tipo.Message, "FirewallPolicyAssessment"), Campo("fraud_prevention_assessment", 11, Tipo.Message, "FraudPreventionAssessment"),
                    Campo("phone_fraud_assessment", 12, Tipo.Message, "PhoneFraudAssessment"), Campo("fraud_signals", 13, Tipo.Message, "FraudSignals"),
                    Campo("assessment_environment", 14, Tipo.Message, "AssessmentEnvironment")),
                Mensaje(typeof(FirewallPolicyAssessment), FirewallPolicyAssessment.Parser),
                Mensaje(typeof(FraudPreventionAssessment), FraudPreventionAssessment.Parser),
                Mensaje(typeof(FraudSignals), FraudSignals.Parser),
                Mensaje(typeof(PhoneFraudAssessment), PhoneFraudAssessment.Parser),
                Mensaje(typeof(AssessmentEnvironment), AssessmentEnvironment.Parser),
            };
            var archivo = new FileDescriptorProto { Name = "google/cloud/recaptchaenterprise/v1/recaptchaenterprise.proto", Package = Paquete, Syntax = "proto3" };
            archivo.MessageType.Add(mensajes.Select(m => m.Item1));
            // The file is registered with no dependencies and no service, whereas the library's
            // recaptchaenterprise.proto imports other files and declares
            // RecaptchaEnterpriseService.
            Descriptor = FileDescriptor.FromGeneratedCode(archivo.ToByteArray(), new FileDescriptor[0],
                new GeneratedClrTypeInfo(null, null, mensajes.Select(m => m.Item2).ToArray()));
        }

        private static Tuple<DescriptorProto, GeneratedClrTypeInfo> Mensaje(Type tipo, MessageParser parser, params FieldDescriptorProto[] campos)
        {
            var mensaje = new DescriptorProto { Name = tipo.Name };
            mensaje.Field.Add(campos);
            // Las enumeraciones anidadas (Types.X) van en el mensaje, con sus valores en el estilo de protoc
            var enumeraciones = tipo.GetNestedTypes().SelectMany(t => t.GetNestedTypes()).Where(t => t.IsEnum).ToArray();
            foreach (var enumeracion in enumeraciones)
            {
                var descriptor = new EnumDescriptorProto { Name = enumeracion.Name };
                // Enum values take the C# member names, such as "Malformed", whereas the library's
                // descriptor carries the .proto names, such as "MALFORMED".
                descriptor.Value.Add(Enum.GetValues(enumeracion).Cast<object>().Select(v => new EnumValueDescriptorProto { Name = v.ToString(), Number = Convert.ToInt32(v) }));
                mensaje.EnumType.Add(descriptor);
            }
            var propiedades = campos.Select(c => string.Concat(c.Name.Split('_').Select(p => char.ToUpper(p[0]) + p.Substring(1)))).ToArray();
            return Tuple.Create(mensaje, new GeneratedClrTypeInfo(tipo, parser, propiedades, null, enumeraciones, null, null));
        }

        private static FieldDescriptorProto Campo(string nombre, int numero, Tipo tipo, string tipoNombre = null, bool repetido = false)
        {
            // JsonName repeats the snake_case name, so JSON output shows "site_key" where the
            // library's descriptor gives the lowerCamelCase "siteKey".
            var campo = new FieldDescriptorProto { Name = nombre, Number = numero, Type = tipo, JsonName = nombre,
                Label = repetido ? FieldDescriptorProto.Types.Label.Repeated : FieldDescriptorProto.Types.Label.Optional };
            if (tipoNombre != null) campo.TypeName = "." + Paquete + "." + tipoNombre;
            return campo;
        }
    }
}
