// Stand-in for the Google.Cloud.RecaptchaEnterprise.V1 package (Google's reCAPTCHA Enterprise client,
// not served here): base of the stand-in message types. It writes, reads, sizes, merges, clones and
// compares a message field by field through the descriptor built in RecaptchaenterpriseReflection,
// in the protobuf wire format, as protoc's generated code does.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace Google.Cloud.RecaptchaEnterprise.V1
{
    public abstract class StandInMessage<T> : IMessage<T>, IBufferMessage, IEquatable<T>, IDeepCloneable<T> where T : StandInMessage<T>, new()
    {
        private UnknownFieldSet _unknownFields;

        public static MessageParser<T> Parser { get; } = new MessageParser<T>(() => new T());

        public static MessageDescriptor Descriptor => RecaptchaenterpriseReflection.Descriptor.MessageTypes.First(m => m.ClrType == typeof(T));

        MessageDescriptor IMessage.Descriptor => Descriptor;

        public T Clone()
        {
            var copia = new T();
            copia.MergeFrom((T)this);
            return copia;
        }

        public void MergeFrom(T other)
        {
            if (other == null) return;
            foreach (var campo in Descriptor.Fields.InFieldNumberOrder())
            {
                var valor = campo.Accessor.GetValue(other);
                if (campo.IsRepeated)
                {
                    var lista = (IList)campo.Accessor.GetValue(this);
                    foreach (var item in (IList)valor) lista.Add(item);
                }
                else if (campo.FieldType == FieldType.Message)
                {
                    if (valor == null) continue;
                    var actual = (IMessage)campo.Accessor.GetValue(this);
                    if (actual == null)
                    {
                        actual = (IMessage)Activator.CreateInstance(valor.GetType());
                        campo.Accessor.SetValue(this, actual);
                    }
                    actual.MergeFrom(((IMessage)valor).ToByteString());
                }
                else if (!EsDefault(campo, valor))
                {
                    campo.Accessor.SetValue(this, valor);
                }
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // A known field number is decoded by its declared type whatever wire type the tag
                // carries, whereas generated code switches on the whole tag and keeps an
                // unexpected wire type as an unknown field.
                var campo = Descriptor.FindFieldByNumber(WireFormat.GetTagFieldNumber(tag));
                var tipo = WireFormat.GetTagWireType(tag);
                if (campo == null)
                {
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                }
                else if (campo.IsRepeated && tipo == WireFormat.WireType.LengthDelimited)
                {
                    // Every repeated field is read as enum values, packed or not, because reasons
                    // in RiskAnalysis is the only repeated field the descriptor declares;
                    // generated code reads each repeated field by its own type.
                    var valores = new CodedInputStream(input.ReadBytes().ToByteArray());
                    var lista = (IList)campo.Accessor.GetValue(this);
                    while (!valores.IsAtEnd) lista.Add(Enum.ToObject(campo.EnumType.ClrType, valores.ReadEnum()));
                }
                else if (campo.IsRepeated)
                {
                    ((IList)campo.Accessor.GetValue(this)).Add(Enum.ToObject(campo.EnumType.ClrType, input.ReadEnum()));
                }
                else
                {
                    switch (campo.FieldType)
                    {
                        case FieldType.String: campo.Accessor.SetValue(this, input.ReadString()); break;
                        case FieldType.Bool: campo.Accessor.SetValue(this, input.ReadBool()); break;
                        case FieldType.Float: campo.Accessor.SetValue(this, input.ReadFloat()); break;
                        case FieldType.Enum: campo.Accessor.SetValue(this, Enum.ToObject(campo.EnumType.ClrType, input.ReadEnum())); break;
                        case FieldType.Message:
                            var mensaje = (IMessage)campo.Accessor.GetValue(this);
                            if (mensaje == null)
                            {
                                mensaje = (IMessage)Activator.CreateInstance(campo.MessageType.ClrType);
                                campo.Accessor.SetValue(this, mensaje);
                            }
                            input.ReadMessage(mensaje);
                            break;
                    }
                }
            }
        }

        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            foreach (var campo in Descriptor.Fields.InFieldNumberOrder())
            {
                var valor = campo.Accessor.GetValue(this);
                if (EsDefault(campo, valor)) continue;
                if (campo.IsRepeated)
                {
                    output.WriteTag(campo.FieldNumber, WireFormat.WireType.LengthDelimited);
                    output.WriteBytes(Empaquetar((IList)valor));
                    continue;
                }
                switch (campo.FieldType)
                {
                    case FieldType.String: output.WriteTag(campo.FieldNumber, WireFormat.WireType.LengthDelimited); output.WriteString((string)valor); break;
                    case FieldType.Bool: output.WriteTag(campo.FieldNumber, WireFormat.WireType.Varint); output.WriteBool((bool)valor); break;
                    case FieldType.Float: output.WriteTag(campo.FieldNumber, WireFormat.WireType.Fixed32); output.WriteFloat((float)valor); break;
                    case FieldType.Enum: output.WriteTag(campo.FieldNumber, WireFormat.WireType.Varint); output.WriteEnum(Convert.ToInt32(valor)); break;
                    case FieldType.Message: output.WriteTag(campo.FieldNumber, WireFormat.WireType.LengthDelimited); output.WriteMessage((IMessage)valor); break;
                }
            }
            _unknownFields?.WriteTo(ref output);
        }

        public int CalculateSize()
        {
            int size = 0;
            foreach (var campo in Descriptor.Fields.InFieldNumberOrder())
            {
                var valor = campo.Accessor.GetValue(this);
                if (EsDefault(campo, valor)) continue;
                size += CodedOutputStream.ComputeTagSize(campo.FieldNumber);
                if (campo.IsRepeated) { size += CodedOutputStream.ComputeBytesSize(Empaquetar((IList)valor)); continue; }
                switch (campo.FieldType)
                {
                    case FieldType.String: size += CodedOutputStream.ComputeStringSize((string)valor); break;
                    case FieldType.Bool: size += CodedOutputStream.ComputeBoolSize((bool)valor); break;
                    case FieldType.Float: size += CodedOutputStream.ComputeFloatSize((float)valor); break;
                    case FieldType.Enum: size += CodedOutputStream.ComputeEnumSize(Convert.ToInt32(valor)); break;
                    case FieldType.Message: size += CodedOutputStream.ComputeMessageSize((IMessage)valor); break;
                }
            }
            return size + (_unknownFields?.CalculateSize() ?? 0);
        }

        public override bool Equals(object other)
        {
            return Equals(other as T);
        }

        public bool Equals(T other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            return Descriptor.Fields.InFieldNumberOrder().All(c => object.Equals(c.Accessor.GetValue(this), c.Accessor.GetValue(other)))
                && object.Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode()
        {
            int hash = 1;
            foreach (var campo in Descriptor.Fields.InFieldNumberOrder())
            {
                // Fields at their default value also enter the hash here, whereas generated code
                // mixes in only fields that are set; equal messages still hash alike.
                hash ^= campo.Accessor.GetValue(this)?.GetHashCode() ?? 0;
            }
            return hash ^ (_unknownFields?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        private static bool EsDefault(FieldDescriptor campo, object valor)
        {
            if (campo.IsRepeated) return ((IList)valor).Count == 0;
            switch (campo.FieldType)
            {
                case FieldType.String: return ((string)valor).Length == 0;
                case FieldType.Bool: return !(bool)valor;
                case FieldType.Float: return (float)valor == 0;
                case FieldType.Enum: return Convert.ToInt32(valor) == 0;
                default: return valor == null;
            }
        }

        // Un campo repetido de enumeraciones va empaquetado (proto3)
        private static ByteString Empaquetar(IList valores)
        {
            var stream = new MemoryStream();
            var output = new CodedOutputStream(stream);
            foreach (var valor in valores) output.WriteEnum(Convert.ToInt32(valor));
            output.Flush();
            return ByteString.CopyFrom(stream.ToArray());
        }
    }
}
