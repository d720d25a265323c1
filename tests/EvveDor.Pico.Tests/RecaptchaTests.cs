/*
 * Checks that a reCAPTCHA Enterprise Assessment message survives protobuf binary encoding intact,
 * and that Clone and MergeFrom copy nested data. Filled builds one assessment with nested
 * messages, enums, a float and a repeated field, and both tests start from it.
 */
using Google.Cloud.RecaptchaEnterprise.V1;
using Google.Protobuf;
using Xunit;

namespace EvveDor.Pico.Tests
{
    public class RecaptchaTests
    {
        /// <summary>
        /// Sets string, bool, enum, float and repeated fields, so each kind of field is checked
        /// after the copy or round trip.
        /// </summary>
        private static Assessment Filled()
        {
            var assessment = new Assessment
            {
                Name = "projects/pico/assessments/a1",
                Event = new Event { Token = "tok-123", SiteKey = "site-key", ExpectedAction = "login" },
                TokenProperties = new TokenProperties { Valid = false, InvalidReason = TokenProperties.Types.InvalidReason.Expired, Action = "login" },
                RiskAnalysis = new RiskAnalysis { Score = 0.25f },
            };
            assessment.RiskAnalysis.Reasons.Add(RiskAnalysis.Types.ClassificationReason.Automation);
            assessment.RiskAnalysis.Reasons.Add(RiskAnalysis.Types.ClassificationReason.TooMuchTraffic);
            return assessment;
        }

        [Fact]
        public void AssessmentSurvivesTheWire()
        {
            var original = Filled();
            var bytes = original.ToByteArray();
            // CalculateSize must match the real encoded length.
            Assert.Equal(original.CalculateSize(), bytes.Length);

            var parsed = Assessment.Parser.ParseFrom(bytes);

            Assert.Equal(original, parsed);
            Assert.Equal("tok-123", parsed.Event.Token);
            Assert.Equal(TokenProperties.Types.InvalidReason.Expired, parsed.TokenProperties.InvalidReason);
            Assert.Equal(2, parsed.RiskAnalysis.Reasons.Count);
            Assert.Equal(RiskAnalysis.Types.ClassificationReason.TooMuchTraffic, parsed.RiskAnalysis.Reasons[1]);
            Assert.Equal(0.25f, parsed.RiskAnalysis.Score);
            // AssessmentName parses the resource Name, and the segment after assessments/ is the
            // id a1.
            Assert.Equal("a1", parsed.AssessmentName.AssessmentId);
        }

        [Fact]
        public void CloneAndMergeAreDeep()
        {
            var original = Filled();
            var clone = original.Clone();
            Assert.Equal(original, clone);
            // Changing the clone's nested Event leaves the original untouched, which shows the
            // clone is deep.
            clone.Event.Token = "other";
            Assert.NotEqual(original, clone);
            Assert.Equal("tok-123", original.Event.Token);

            var merged = new Assessment { Event = new Event { UserAgent = "ua" } };
            // MergeFrom merges nested messages field by field. The target keeps UserAgent, which
            // the source leaves unset, and gains the source's token and both reasons.
            merged.MergeFrom(original);
            Assert.Equal("ua", merged.Event.UserAgent);
            Assert.Equal("tok-123", merged.Event.Token);
            Assert.Equal(2, merged.RiskAnalysis.Reasons.Count);
        }
    }
}
