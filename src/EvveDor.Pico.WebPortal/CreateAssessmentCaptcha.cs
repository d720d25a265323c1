/*
 * Wraps one reCAPTCHA Enterprise assessment call in a Response. The token is sent with the site
 * key and expected action. A failure names the invalid reason or the mismatched action, and
 * success carries the risk score as text. Any exception, network errors included, comes back as
 * IsException instead of propagating.
 */
using System;
using System.Configuration;
using System.Globalization;
using EvveDor.Framework;
using Google.Cloud.RecaptchaEnterprise.V1;

namespace EvveDor.Pico.WebPortal
{
    public class CreateAssessmentCaptcha
    {
        // Evalúa el token de reCAPTCHA Enterprise; IsSuccess solo si el servicio lo juzga válido para la acción esperada
        public Response createAssessment(string projectID, string recaptchaKey, string token, string recaptchaAction)
        {
            try
            {
                // The endpoint comes from the RecaptchaEndpoint app setting; if that is absent,
                // the builder uses Google's default.
                var client = new RecaptchaEnterpriseServiceClientBuilder { Endpoint = ConfigurationManager.AppSettings["RecaptchaEndpoint"] }.Build();
                var request = new CreateAssessmentRequest
                {
                    Assessment = new Assessment { Event = new Event { Token = token ?? "", SiteKey = recaptchaKey, ExpectedAction = recaptchaAction ?? "" } },
                    ParentAsProjectName = new ProjectName(projectID),
                };
                var response = client.CreateAssessment(request);
                if (response.TokenProperties == null || !response.TokenProperties.Valid)
                {
                    return new Response { Message = "Captcha no válido: " + response.TokenProperties?.InvalidReason };
                }
                if (response.TokenProperties.Action != (recaptchaAction ?? ""))
                {
                    return new Response { Message = "Captcha no válido: la acción es " + response.TokenProperties.Action };
                }
                // Invariant culture keeps a decimal point, e.g. 0.9 rather than 0,9; a missing
                // risk analysis gives 0.
                return new Response { IsSuccess = true, Value = (response.RiskAnalysis?.Score ?? 0).ToString(CultureInfo.InvariantCulture) };
            }
            catch (Exception ex)
            {
                return new Response { IsException = true, Message = ex.Message };
            }
        }
    }
}
