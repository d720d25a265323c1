/*
 * Holds one assessment record as a protobuf message: a resource name string plus eleven optional
 * sub-messages, each null until set or read. Bytes come in through the static Parser or
 * MergeFrom(CodedInputStream), which hand control to InternalMergeFrom; that method dispatches on
 * each wire tag and fills the matching field. Output goes the reverse way: WriteTo hands off to
 * InternalWriteTo, and CalculateSize must count exactly the bytes that method emits. Equals,
 * GetHashCode, the copy constructor and both MergeFrom overloads all walk the same field list.
 * Fields with tags this type does not know are kept in _unknownFields, so they survive a
 * read-then-write round trip.
 */
using gcr = Google.Cloud.RecaptchaEnterprise.V1;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using sys = System;

namespace Google.Cloud.RecaptchaEnterprise.V1
{
    /// <summary>The Assessment resource.</summary>
    [sys::Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class Assessment : pb::IMessage<Assessment>, sys::IEquatable<Assessment>, pb::IDeepCloneable<Assessment>, pb::IBufferMessage
    {
        /// <summary>
        /// Shared by all callers; the lambda gives the parser an empty Assessment, which it then
        /// fills through the merge path.
        /// </summary>
        private static readonly pb::MessageParser<Assessment> _parser = new pb::MessageParser<Assessment>(() => new Assessment());
        /// <summary>
        /// Holds fields read from the wire whose tags match no case in InternalMergeFrom; it stays
        /// null until the first such field appears, and every method below checks for null before
        /// using it.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>
        /// Static entry point for parsing, for example Assessment.Parser.ParseFrom(bytes).
        /// </summary>
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<Assessment> Parser { get { return _parser; } }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor
        {
            // The index picks the eighth message type in the file-level descriptor; it must match
            // the position of this message in that descriptor, or reflection and JSON formatting
            // would describe the wrong type.
            get { return RecaptchaenterpriseReflection.Descriptor.MessageTypes[7]; }
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor
        {
            // The interface member returns the same static descriptor, so reflection gives the
            // same result whether it starts from the type or from an instance.
            get { return Descriptor; }
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Assessment()
        {
        }

        /// <summary>
        /// Makes a deep copy, so changing a sub-message of the copy leaves the source unchanged.
        /// </summary>
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Assessment(Assessment other) : this()
        {
            // Sharing the string reference is enough here, because .NET strings are immutable.
            name_ = other.name_;
            // Each sub-message is cloned only when present; an absent (null) field stays null in
            // the copy, so the copy keeps the source's presence state.
            event_ = other.event_ != null ? other.event_.Clone() : null;
            riskAnalysis_ = other.riskAnalysis_ != null ? other.riskAnalysis_.Clone() : null;
            tokenProperties_ = other.tokenProperties_ != null ? other.tokenProperties_.Clone() : null;
            accountVerification_ = other.accountVerification_ != null ? other.accountVerification_.Clone() : null;
            accountDefenderAssessment_ = other.accountDefenderAssessment_ != null ? other.accountDefenderAssessment_.Clone() : null;
            privatePasswordLeakVerification_ = other.privatePasswordLeakVerification_ != null ? other.privatePasswordLeakVerification_.Clone() : null;
            firewallPolicyAssessment_ = other.firewallPolicyAssessment_ != null ? other.firewallPolicyAssessment_.Clone() : null;
            fraudPreventionAssessment_ = other.fraudPreventionAssessment_ != null ? other.fraudPreventionAssessment_.Clone() : null;
            fraudSignals_ = other.fraudSignals_ != null ? other.fraudSignals_.Clone() : null;
            phoneFraudAssessment_ = other.phoneFraudAssessment_ != null ? other.phoneFraudAssessment_.Clone() : null;
            assessmentEnvironment_ = other.assessmentEnvironment_ != null ? other.assessmentEnvironment_.Clone() : null;
            // Unknown fields are copied too, so a cloned message writes the same bytes as its
            // source.
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Assessment Clone()
        {
            // Delegates to the copy constructor, which means Clone is a deep copy and not a
            // shallow one.
            return new Assessment(this);
        }

        /// <summary>Field number for the "name" field.</summary>
        public const int NameFieldNumber = 1;
        /// <summary>
        /// Starts as the empty string and never becomes null, because the setter rejects null; the
        /// other methods rely on this when they read Name.Length with no null check.
        /// </summary>
        private string name_ = "";
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Name
        {
            get { return name_; }
            // Assigning null throws ArgumentNullException instead of storing it; to clear the
            // name, assign "".
            set { name_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>Field number for the "event" field.</summary>
        public const int EventFieldNumber = 2;
        /// <summary>
        /// Null means the field is absent: it is then left out of serialization, hashing and
        /// merging, and an absent field compares unequal to an empty one that has been set.
        /// </summary>
        private Event event_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public Event Event
        {
            get { return event_; }
            // Stores the reference as given with no copy, so later changes to the assigned object
            // show through this property; assigning null clears the field.
            set { event_ = value; }
        }

        /// <summary>Field number for the "risk_analysis" field.</summary>
        public const int RiskAnalysisFieldNumber = 3;
        private RiskAnalysis riskAnalysis_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public RiskAnalysis RiskAnalysis
        {
            get { return riskAnalysis_; }
            set { riskAnalysis_ = value; }
        }

        /// <summary>Field number for the "token_properties" field.</summary>
        public const int TokenPropertiesFieldNumber = 4;
        private TokenProperties tokenProperties_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public TokenProperties TokenProperties
        {
            get { return tokenProperties_; }
            set { tokenProperties_ = value; }
        }

        /// <summary>Field number for the "account_verification" field.</summary>
        public const int AccountVerificationFieldNumber = 5;
        private AccountVerificationInfo accountVerification_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AccountVerificationInfo AccountVerification
        {
            get { return accountVerification_; }
            set { accountVerification_ = value; }
        }

        /// <summary>Field number for the "account_defender_assessment" field.</summary>
        public const int AccountDefenderAssessmentFieldNumber = 6;
        private AccountDefenderAssessment accountDefenderAssessment_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AccountDefenderAssessment AccountDefenderAssessment
        {
            get { return accountDefenderAssessment_; }
            set { accountDefenderAssessment_ = value; }
        }

        /// <summary>Field number for the "private_password_leak_verification" field.</summary>
        public const int PrivatePasswordLeakVerificationFieldNumber = 8;
        private PrivatePasswordLeakVerification privatePasswordLeakVerification_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public PrivatePasswordLeakVerification PrivatePasswordLeakVerification
        {
            get { return privatePasswordLeakVerification_; }
            set { privatePasswordLeakVerification_ = value; }
        }

        /// <summary>Field number for the "firewall_policy_assessment" field.</summary>
        public const int FirewallPolicyAssessmentFieldNumber = 10;
        private FirewallPolicyAssessment firewallPolicyAssessment_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public FirewallPolicyAssessment FirewallPolicyAssessment
        {
            get { return firewallPolicyAssessment_; }
            set { firewallPolicyAssessment_ = value; }
        }

        /// <summary>Field number for the "fraud_prevention_assessment" field.</summary>
        public const int FraudPreventionAssessmentFieldNumber = 11;
        private FraudPreventionAssessment fraudPreventionAssessment_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public FraudPreventionAssessment FraudPreventionAssessment
        {
            get { return fraudPreventionAssessment_; }
            set { fraudPreventionAssessment_ = value; }
        }

        /// <summary>Field number for the "fraud_signals" field.</summary>
        public const int FraudSignalsFieldNumber = 13;
        private FraudSignals fraudSignals_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public FraudSignals FraudSignals
        {
            get { return fraudSignals_; }
            set { fraudSignals_ = value; }
        }

        /// <summary>Field number for the "phone_fraud_assessment" field.</summary>
        public const int PhoneFraudAssessmentFieldNumber = 12;
        private PhoneFraudAssessment phoneFraudAssessment_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public PhoneFraudAssessment PhoneFraudAssessment
        {
            get { return phoneFraudAssessment_; }
            set { phoneFraudAssessment_ = value; }
        }

        /// <summary>Field number for the "assessment_environment" field.</summary>
        public const int AssessmentEnvironmentFieldNumber = 14;
        private AssessmentEnvironment assessmentEnvironment_;
        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public AssessmentEnvironment AssessmentEnvironment
        {
            get { return assessmentEnvironment_; }
            set { assessmentEnvironment_ = value; }
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            // Any object that is not an Assessment becomes null through the cast and so compares
            // unequal.
            return Equals(other as Assessment);
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(Assessment other)
        {
            // Null is never equal; the same reference always is, which skips the field-by-field
            // walk.
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            // Uses C# string equality, which is ordinal and case-sensitive.
            if (Name != other.Name) return false;
            // object.Equals treats two nulls as equal and null against non-null as unequal;
            // otherwise it calls the sub-message's own Equals, so the comparison goes deep.
            if (!object.Equals(Event, other.Event)) return false;
            if (!object.Equals(RiskAnalysis, other.RiskAnalysis)) return false;
            if (!object.Equals(TokenProperties, other.TokenProperties)) return false;
            if (!object.Equals(AccountVerification, other.AccountVerification)) return false;
            if (!object.Equals(AccountDefenderAssessment, other.AccountDefenderAssessment)) return false;
            if (!object.Equals(PrivatePasswordLeakVerification, other.PrivatePasswordLeakVerification)) return false;
            if (!object.Equals(FirewallPolicyAssessment, other.FirewallPolicyAssessment)) return false;
            if (!object.Equals(FraudPreventionAssessment, other.FraudPreventionAssessment)) return false;
            if (!object.Equals(FraudSignals, other.FraudSignals)) return false;
            if (!object.Equals(PhoneFraudAssessment, other.PhoneFraudAssessment)) return false;
            if (!object.Equals(AssessmentEnvironment, other.AssessmentEnvironment)) return false;
            // Two messages with the same known fields but different unknown fields are still
            // unequal.
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // XORs together the hashes of the fields that are set, starting from 1. Equal messages
            // have equal fields, so they always produce the same hash.
            int hash = 1;
            // An empty name adds nothing; equal messages both have an empty name, so skipping it
            // keeps the hash consistent with Equals.
            if (Name.Length != 0) hash ^= Name.GetHashCode();
            if (event_ != null) hash ^= Event.GetHashCode();
            if (riskAnalysis_ != null) hash ^= RiskAnalysis.GetHashCode();
            if (tokenProperties_ != null) hash ^= TokenProperties.GetHashCode();
            if (accountVerification_ != null) hash ^= AccountVerification.GetHashCode();
            if (accountDefenderAssessment_ != null) hash ^= AccountDefenderAssessment.GetHashCode();
            if (privatePasswordLeakVerification_ != null) hash ^= PrivatePasswordLeakVerification.GetHashCode();
            if (firewallPolicyAssessment_ != null) hash ^= FirewallPolicyAssessment.GetHashCode();
            if (fraudPreventionAssessment_ != null) hash ^= FraudPreventionAssessment.GetHashCode();
            if (fraudSignals_ != null) hash ^= FraudSignals.GetHashCode();
            if (phoneFraudAssessment_ != null) hash ^= PhoneFraudAssessment.GetHashCode();
            if (assessmentEnvironment_ != null) hash ^= AssessmentEnvironment.GetHashCode();
            // Unknown fields count in the hash as well, matching their part in Equals.
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString()
        {
            // Renders the message as JSON text; the DebuggerDisplay attribute on the class uses
            // this as the debugger's view.
            return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            // The protobuf runtime takes the stream through its write context and ends up calling
            // InternalWriteTo below, so changes to the output belong there.
            output.WriteRawMessage(this);
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            // An empty name is the default value and is not written, so a message with only
            // default content serializes to zero bytes.
            if (Name.Length != 0)
            {
                // Each tag is the field number shifted left by three, ORed with wire type 2
                // (length-delimited). For Name, field 1: (1 << 3) | 2 = 10.
                output.WriteRawTag(10);
                output.WriteString(Name);
            }
            if (event_ != null)
            {
                output.WriteRawTag(18);
                // WriteMessage writes the sub-message's length and then its bytes; that length
                // comes from the same size logic that CalculateSize uses.
                output.WriteMessage(Event);
            }
            if (riskAnalysis_ != null)
            {
                output.WriteRawTag(26);
                output.WriteMessage(RiskAnalysis);
            }
            if (tokenProperties_ != null)
            {
                output.WriteRawTag(34);
                output.WriteMessage(TokenProperties);
            }
            if (accountVerification_ != null)
            {
                output.WriteRawTag(42);
                output.WriteMessage(AccountVerification);
            }
            if (accountDefenderAssessment_ != null)
            {
                output.WriteRawTag(50);
                output.WriteMessage(AccountDefenderAssessment);
            }
            if (privatePasswordLeakVerification_ != null)
            {
                // Field 8: (8 << 3) | 2 = 66. The tag values here must match the case labels in
                // InternalMergeFrom exactly, or the written fields would be read back as unknown.
                output.WriteRawTag(66);
                output.WriteMessage(PrivatePasswordLeakVerification);
            }
            if (firewallPolicyAssessment_ != null)
            {
                output.WriteRawTag(82);
                output.WriteMessage(FirewallPolicyAssessment);
            }
            if (fraudPreventionAssessment_ != null)
            {
                output.WriteRawTag(90);
                output.WriteMessage(FraudPreventionAssessment);
            }
            // Fields are written in ascending field-number order, so phone fraud (field 12, tag
            // 98) comes before fraud signals (field 13, tag 106), even though the properties are
            // declared the other way round.
            if (phoneFraudAssessment_ != null)
            {
                output.WriteRawTag(98);
                output.WriteMessage(PhoneFraudAssessment);
            }
            if (fraudSignals_ != null)
            {
                output.WriteRawTag(106);
                output.WriteMessage(FraudSignals);
            }
            if (assessmentEnvironment_ != null)
            {
                output.WriteRawTag(114);
                output.WriteMessage(AssessmentEnvironment);
            }
            // Unknown fields are written last, as raw bytes, so data this type could not interpret
            // is passed on unchanged.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            // Must add up exactly the bytes InternalWriteTo writes; a length prefix built from a
            // wrong size would corrupt any enclosing message.
            int size = 0;
            if (Name.Length != 0)
            {
                // The 1 counts the tag byte: every field number here is at most 14, so each tag is
                // at most (14 << 3) | 2 = 114 and fits in one varint byte, being under 128. A
                // field numbered 16 or higher would need 2 bytes here.
                size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
            }
            if (event_ != null)
            {
                // ComputeMessageSize includes the length prefix as well as the sub-message body.
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(Event);
            }
            if (riskAnalysis_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(RiskAnalysis);
            }
            if (tokenProperties_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(TokenProperties);
            }
            if (accountVerification_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(AccountVerification);
            }
            if (accountDefenderAssessment_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(AccountDefenderAssessment);
            }
            if (privatePasswordLeakVerification_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(PrivatePasswordLeakVerification);
            }
            if (firewallPolicyAssessment_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FirewallPolicyAssessment);
            }
            if (fraudPreventionAssessment_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FraudPreventionAssessment);
            }
            if (fraudSignals_ != null)
            {
                // Summing in a different order from the write sequence is harmless, because
                // addition gives the same total either way.
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(FraudSignals);
            }
            if (phoneFraudAssessment_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(PhoneFraudAssessment);
            }
            if (assessmentEnvironment_ != null)
            {
                size += 1 + pb::CodedOutputStream.ComputeMessageSize(AssessmentEnvironment);
            }
            if (_unknownFields != null)
            {
                // Adds the exact byte count of the retained unknown fields, since InternalWriteTo
                // writes them all back out.
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(Assessment other)
        {
            // Merging null is a no-op instead of an error.
            if (other == null)
            {
                return;
            }
            // A non-empty name from the other message overwrites this one; an empty one leaves the
            // current name in place, so merging can never clear it.
            if (other.Name.Length != 0)
            {
                Name = other.Name;
            }
            // A present sub-message is merged field by field into the existing one, not swapped in
            // by reference. Example: if this Event has one field set and the other's Event has a
            // second, the result has both.
            if (other.event_ != null)
            {
                if (event_ == null)
                {
                    // Creates an empty target first, so the data is copied in through MergeFrom
                    // and this message never shares the other's sub-message object.
                    Event = new Event();
                }
                Event.MergeFrom(other.Event);
            }
            if (other.riskAnalysis_ != null)
            {
                if (riskAnalysis_ == null)
                {
                    RiskAnalysis = new RiskAnalysis();
                }
                RiskAnalysis.MergeFrom(other.RiskAnalysis);
            }
            if (other.tokenProperties_ != null)
            {
                if (tokenProperties_ == null)
                {
                    TokenProperties = new TokenProperties();
                }
                TokenProperties.MergeFrom(other.TokenProperties);
            }
            if (other.accountVerification_ != null)
            {
                if (accountVerification_ == null)
                {
                    AccountVerification = new AccountVerificationInfo();
                }
                AccountVerification.MergeFrom(other.AccountVerification);
            }
            if (other.accountDefenderAssessment_ != null)
            {
                if (accountDefenderAssessment_ == null)
                {
                    AccountDefenderAssessment = new AccountDefenderAssessment();
                }
                AccountDefenderAssessment.MergeFrom(other.AccountDefenderAssessment);
            }
            if (other.privatePasswordLeakVerification_ != null)
            {
                if (privatePasswordLeakVerification_ == null)
                {
                    PrivatePasswordLeakVerification = new PrivatePasswordLeakVerification();
                }
                PrivatePasswordLeakVerification.MergeFrom(other.PrivatePasswordLeakVerification);
            }
            if (other.firewallPolicyAssessment_ != null)
            {
                if (firewallPolicyAssessment_ == null)
                {
                    FirewallPolicyAssessment = new FirewallPolicyAssessment();
                }
                FirewallPolicyAssessment.MergeFrom(other.FirewallPolicyAssessment);
            }
            if (other.fraudPreventionAssessment_ != null)
            {
                if (fraudPreventionAssessment_ == null)
                {
                    FraudPreventionAssessment = new FraudPreventionAssessment();
                }
                FraudPreventionAssessment.MergeFrom(other.FraudPreventionAssessment);
            }
            if (other.fraudSignals_ != null)
            {
                if (fraudSignals_ == null)
                {
                    FraudSignals = new FraudSignals();
                }
                FraudSignals.MergeFrom(other.FraudSignals);
            }
            if (other.phoneFraudAssessment_ != null)
            {
                if (phoneFraudAssessment_ == null)
                {
                    PhoneFraudAssessment = new PhoneFraudAssessment();
                }
                PhoneFraudAssessment.MergeFrom(other.PhoneFraudAssessment);
            }
            if (other.assessmentEnvironment_ != null)
            {
                if (assessmentEnvironment_ == null)
                {
                    AssessmentEnvironment = new AssessmentEnvironment();
                }
                AssessmentEnvironment.MergeFrom(other.AssessmentEnvironment);
            }
            // Combines both sets of unknown fields; the helper handles a null on either side.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input)
        {
            // The runtime reads through a parse context and calls InternalMergeFrom below; because
            // it merges, fields already set stay unless the input overrides them.
            input.ReadRawMessage(this);
        }

        [sys::Diagnostics.DebuggerNonUserCode]
        [sys::CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            // ReadTag returns 0 when the input ends, which stops the loop; every other tag is one
            // of the cases below or the default.
            while ((tag = input.ReadTag()) != 0)
            {
                switch (tag)
                {
                    default:
                        // Any tag not listed, including a known field number sent with an
                        // unexpected wire type, is kept in _unknownFields rather than dropped or
                        // treated as an error.
                        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10:
                    {
                        // If the name appears more than once in the input, the last value wins.
                        Name = input.ReadString();
                        break;
                    }
                    case 18:
                    {
                        // The existing instance is reused, so a sub-message that occurs more than
                        // once in the input, or that was set before parsing, is merged into
                        // instead of replaced.
                        if (event_ == null)
                        {
                            Event = new Event();
                        }
                        input.ReadMessage(Event);
                        break;
                    }
                    case 26:
                    {
                        if (riskAnalysis_ == null)
                        {
                            RiskAnalysis = new RiskAnalysis();
                        }
                        input.ReadMessage(RiskAnalysis);
                        break;
                    }
                    case 34:
                    {
                        if (tokenProperties_ == null)
                        {
                            TokenProperties = new TokenProperties();
                        }
                        input.ReadMessage(TokenProperties);
                        break;
                    }
                    case 42:
                    {
                        if (accountVerification_ == null)
                        {
                            AccountVerification = new AccountVerificationInfo();
                        }
                        input.ReadMessage(AccountVerification);
                        break;
                    }
                    case 50:
                    {
                        if (accountDefenderAssessment_ == null)
                        {
                            AccountDefenderAssessment = new AccountDefenderAssessment();
                        }
                        input.ReadMessage(AccountDefenderAssessment);
                        break;
                    }
                    // Tag 66 is field 8; field numbers 7 and 9 have no case, so data under them
                    // falls to the default branch.
                    case 66:
                    {
                        if (privatePasswordLeakVerification_ == null)
                        {
                            PrivatePasswordLeakVerification = new PrivatePasswordLeakVerification();
                        }
                        input.ReadMessage(PrivatePasswordLeakVerification);
                        break;
                    }
                    case 82:
                    {
                        if (firewallPolicyAssessment_ == null)
                        {
                            FirewallPolicyAssessment = new FirewallPolicyAssessment();
                        }
                        input.ReadMessage(FirewallPolicyAssessment);
                        break;
                    }
                    case 90:
                    {
                        if (fraudPreventionAssessment_ == null)
                        {
                            FraudPreventionAssessment = new FraudPreventionAssessment();
                        }
                        input.ReadMessage(FraudPreventionAssessment);
                        break;
                    }
                    case 98:
                    {
                        if (phoneFraudAssessment_ == null)
                        {
                            PhoneFraudAssessment = new PhoneFraudAssessment();
                        }
                        input.ReadMessage(PhoneFraudAssessment);
                        break;
                    }
                    // Tag 106 is field 13, (13 << 3) | 2; the cases follow tag order, not the
                    // order of the property declarations.
                    case 106:
                    {
                        if (fraudSignals_ == null)
                        {
                            FraudSignals = new FraudSignals();
                        }
                        input.ReadMessage(FraudSignals);
                        break;
                    }
                    case 114:
                    {
                        if (assessmentEnvironment_ == null)
                        {
                            AssessmentEnvironment = new AssessmentEnvironment();
                        }
                        input.ReadMessage(AssessmentEnvironment);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// <see cref="AssessmentName"/>-typed view over the <see cref="Name"/> resource name property.
        /// </summary>
        public gcr::AssessmentName AssessmentName
        {
            // Gives null for a null or empty name instead of attempting to parse it; with
            // allowUnparsed set to true, a string that matches no known name pattern is kept as an
            // unparsed name rather than rejected.
            get => string.IsNullOrEmpty(Name) ? null : gcr::AssessmentName.Parse(Name, allowUnparsed: true);
            // Assigning null stores "" through the Name setter, which would otherwise throw on
            // null; a non-null value is stored as its string form.
            set => Name = value?.ToString() ?? "";
        }
    }
}
