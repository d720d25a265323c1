// Stand-in for the Google.Cloud.RecaptchaEnterprise.V1 package (Google's reCAPTCHA Enterprise client,
// not served here): the resource name "projects/{project}/assessments/{assessment}" of an assessment.
using System;

namespace Google.Cloud.RecaptchaEnterprise.V1
{
    public sealed class AssessmentName
    {
        private readonly string _unparsed;

        /// <summary>
        /// This stub takes null or empty ids as they are, unlike the library's constructor, which
        /// throws ArgumentException for either.
        /// </summary>
        public AssessmentName(string projectId, string assessmentId)
        {
            ProjectId = projectId;
            AssessmentId = assessmentId;
        }

        private AssessmentName(string unparsed)
        {
            _unparsed = unparsed;
        }

        public string ProjectId { get; }
        public string AssessmentId { get; }

        public static AssessmentName Parse(string assessmentName, bool allowUnparsed)
        {
            var partes = assessmentName.Split('/');
            if (partes.Length == 4 && partes[0] == "projects" && partes[2] == "assessments" && partes[1].Length > 0 && partes[3].Length > 0)
            {
                return new AssessmentName(partes[1], partes[3]);
            }
            if (allowUnparsed)
            {
                return new AssessmentName(assessmentName);
            }
            throw new ArgumentException("Invalid resource name: " + assessmentName, nameof(assessmentName));
        }

        public override string ToString()
        {
            return _unparsed ?? "projects/" + ProjectId + "/assessments/" + AssessmentId;
        }
    }
}
