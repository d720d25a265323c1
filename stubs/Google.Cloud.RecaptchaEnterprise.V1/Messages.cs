// Stand-in for the Google.Cloud.RecaptchaEnterprise.V1 package (Google's reCAPTCHA Enterprise client,
// not served here): the message types that Assessment.cs and CreateAssessmentCaptcha use, with the
// fields they read and write, under the field numbers of Google's recaptchaenterprise.proto.
using Google.Protobuf.Collections;

namespace Google.Cloud.RecaptchaEnterprise.V1
{
    public sealed class CreateAssessmentRequest : StandInMessage<CreateAssessmentRequest>
    {
        public string Parent { get; set; } = "";
        public Assessment Assessment { get; set; }

        public ProjectName ParentAsProjectName
        {
            // A Parent not shaped "projects/{id}" makes this getter throw here, whereas the
            // library parses it with unparsed names allowed.
            get => string.IsNullOrEmpty(Parent) ? null : ProjectName.Parse(Parent);
            set => Parent = value?.ToString() ?? "";
        }
    }

    public sealed class Event : StandInMessage<Event>
    {
        public string Token { get; set; } = "";
        public string SiteKey { get; set; } = "";
        public string UserAgent { get; set; } = "";
        public string UserIpAddress { get; set; } = "";
        public string ExpectedAction { get; set; } = "";
    }

    public sealed class TokenProperties : StandInMessage<TokenProperties>
    {
        public bool Valid { get; set; }
        public Types.InvalidReason InvalidReason { get; set; }
        public string Hostname { get; set; } = "";
        public string Action { get; set; } = "";

        public static class Types
        {
            public enum InvalidReason
            {
                Unspecified = 0, UnknownInvalidReason = 1, Malformed = 2, Expired = 3, Dupe = 4, Missing = 5, BrowserError = 6
            }
        }
    }

    public sealed class RiskAnalysis : StandInMessage<RiskAnalysis>
    {
        public float Score { get; set; }
        public RepeatedField<Types.ClassificationReason> Reasons { get; } = new RepeatedField<Types.ClassificationReason>();

        public static class Types
        {
            public enum ClassificationReason
            {
                Unspecified = 0, Automation = 1, UnexpectedEnvironment = 2, TooMuchTraffic = 3, UnexpectedUsagePatterns = 4, LowConfidenceScore = 5
            }
        }
    }

    /// <summary>
    /// This stub declares no fields, so whatever is read into it stays as unknown fields, unlike
    /// the library's message.
    /// </summary>
    public sealed class AccountVerificationInfo : StandInMessage<AccountVerificationInfo> { }

    public sealed class AccountDefenderAssessment : StandInMessage<AccountDefenderAssessment> { }

    public sealed class PrivatePasswordLeakVerification : StandInMessage<PrivatePasswordLeakVerification> { }

    public sealed class FirewallPolicyAssessment : StandInMessage<FirewallPolicyAssessment> { }

    public sealed class FraudPreventionAssessment : StandInMessage<FraudPreventionAssessment> { }

    public sealed class FraudSignals : StandInMessage<FraudSignals> { }

    public sealed class PhoneFraudAssessment : StandInMessage<PhoneFraudAssessment> { }

    public sealed class AssessmentEnvironment : StandInMessage<AssessmentEnvironment> { }
}
