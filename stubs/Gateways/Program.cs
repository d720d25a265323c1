// Stand-in for the outside services the program calls over HTTP, on 127.0.0.1 (port from the arguments, 8090 by default):
//   POST /sms, POST /push            SMS and push gateways: keep what they receive; GET /sms, GET /push list it
//   POST /v1/chat/completions        OpenAI's chat completions: answers from the sentence it received
//   POST /v1/projects/{p}/assessments reCAPTCHA Enterprise: reads an Assessment (protobuf bytes) and answers it judged;
//                                    no token is valid unless POST /recaptcha/valid {"token","action"} made it so
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Google.Protobuf;

int puerto = args.Length > 0 ? int.Parse(args[0]) : 8090;
var recibidos = new Dictionary<string, List<JsonNode>> { ["sms"] = new(), ["push"] = new() };
var tokensValidos = new Dictionary<string, string>();
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{puerto}/");
listener.Start();
Console.WriteLine("Gateways (stand-in) en 127.0.0.1:" + puerto);

while (true)
{
    var ctx = await listener.GetContextAsync();
    try
    {
        var ruta = ctx.Request.Url!.AbsolutePath.Trim('/');
        var cuerpo = new MemoryStream();
        ctx.Request.InputStream.CopyTo(cuerpo);
        lock (recibidos)
        {
            if (recibidos.TryGetValue(ruta, out var lista))
            {
                if (ctx.Request.HttpMethod == "POST")
                {
                    lista.Add(JsonNode.Parse(cuerpo.ToArray())!);
                    Responder(ctx, 200, "application/json", "{\"enviado\":true}");
                }
                else Responder(ctx, 200, "application/json", new JsonArray(lista.Select(n => n.DeepClone()).ToArray()).ToJsonString());
            }
            else if (ruta == "v1/chat/completions")
            {
                var peticion = JsonNode.Parse(cuerpo.ToArray())!;
                var frase = peticion["messages"]!.AsArray().Last()!["content"]!;
                var texto = frase is JsonArray partes ? string.Concat(partes.Select(p => (string?)p!["text"])) : (string)frase!;
                // The reply only echoes the last message's text after a fixed prefix, and usage
                // counts space-separated words ("a b c" gives 3 prompt, 4 completion and 7 total),
                // whereas OpenAI's model writes the reply and counts tokenizer tokens.
                var respuesta = new JsonObject
                {
                    ["id"] = "chatcmpl-" + Guid.NewGuid().ToString("N"), ["object"] = "chat.completion", ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    ["model"] = (string?)peticion["model"],
                    ["choices"] = new JsonArray(new JsonObject
                    {
                        ["index"] = 0, ["finish_reason"] = "stop",
                        ["message"] = new JsonObject { ["role"] = "assistant", ["content"] = "Recibí: " + texto },
                    }),
                    ["usage"] = new JsonObject { ["prompt_tokens"] = texto.Split(' ').Length, ["completion_tokens"] = texto.Split(' ').Length + 1, ["total_tokens"] = 2 * texto.Split(' ').Length + 1 },
                };
                Responder(ctx, 200, "application/json", respuesta.ToJsonString());
            }
            else if (ruta == "recaptcha/valid")
            {
                var token = JsonNode.Parse(cuerpo.ToArray())!;
                tokensValidos[(string)token["token"]!] = (string?)token["action"] ?? "";
                Responder(ctx, 200, "application/json", "{}");
            }
            else if (ruta.StartsWith("v1/projects/") && ruta.EndsWith("/assessments"))
            {
                var evaluacion = Recaptcha.Evaluar(cuerpo.ToArray(), tokensValidos);
                ctx.Response.ContentType = "application/x-protobuf";
                ctx.Response.OutputStream.Write(evaluacion);
                ctx.Response.Close();
            }
            else Responder(ctx, 404, "application/json", "{\"mensaje\":\"no encontrado\"}");
        }
    }
    catch (Exception ex)
    {
        Responder(ctx, 400, "application/json", JsonSerializer.Serialize(new { mensaje = ex.Message }));
    }
}

static void Responder(HttpListenerContext ctx, int estado, string tipo, string texto)
{
    ctx.Response.StatusCode = estado;
    ctx.Response.ContentType = tipo;
    var datos = Encoding.UTF8.GetBytes(texto);
    ctx.Response.OutputStream.Write(datos);
    ctx.Response.Close();
}

// The Assessment's wire format (fields of Google's recaptchaenterprise.proto): event = 2 (token = 1),
// risk_analysis = 3 (score = 1), token_properties = 4 (valid = 1, invalid_reason = 2, action = 5)
static class Recaptcha
{
    public static byte[] Evaluar(byte[] peticion, Dictionary<string, string> validos)
    {
        string token = "", nombre = "";
        var entrada = new CodedInputStream(peticion);
        for (uint tag; (tag = entrada.ReadTag()) != 0;)
        {
            if (tag == 10) nombre = entrada.ReadString();
            else if (tag == 18)
            {
                var evento = new CodedInputStream(entrada.ReadBytes().ToByteArray());
                for (uint t; (t = evento.ReadTag()) != 0;)
                {
                    if (t == 10) token = evento.ReadString();
                    else evento.SkipLastField();
                }
            }
            else entrada.SkipLastField();
        }
        // A registered token passes on every later assessment; an empty token is reported Missing
        // and any other unregistered one Malformed, while the real service also rejects expired
        // and reused tokens.
        bool valido = validos.TryGetValue(token, out var accionToken);
        var propiedades = new MemoryStream();
        var p = new CodedOutputStream(propiedades);
        if (valido) { p.WriteTag(1, WireFormat.WireType.Varint); p.WriteBool(true); p.WriteTag(5, WireFormat.WireType.LengthDelimited); p.WriteString(accionToken!); }
        else { p.WriteTag(2, WireFormat.WireType.Varint); p.WriteEnum(token.Length == 0 ? 5 : 2); }
        p.Flush();
        var riesgo = new MemoryStream();
        var r = new CodedOutputStream(riesgo);
        // The score is fixed at 0.9 for a registered token and 0.0 otherwise, with no reasons,
        // whereas the real service rates risk anywhere from 0.0 to 1.0.
        r.WriteTag(1, WireFormat.WireType.Fixed32); r.WriteFloat(valido ? 0.9f : 0.0f);
        r.Flush();
        var salida = new MemoryStream();
        var o = new CodedOutputStream(salida);
        o.WriteTag(1, WireFormat.WireType.LengthDelimited); o.WriteString(nombre.Length > 0 ? nombre : "assessments/" + Guid.NewGuid().ToString("N"));
        o.WriteTag(2, WireFormat.WireType.LengthDelimited); o.WriteBytes(ByteString.CopyFrom(peticion.Length > 0 ? Evento(peticion) : Array.Empty<byte>()));
        o.WriteTag(3, WireFormat.WireType.LengthDelimited); o.WriteBytes(ByteString.CopyFrom(riesgo.ToArray()));
        o.WriteTag(4, WireFormat.WireType.LengthDelimited); o.WriteBytes(ByteString.CopyFrom(propiedades.ToArray()));
        o.Flush();
        return salida.ToArray();
    }

    private static byte[] Evento(byte[] peticion)
    {
        var entrada = new CodedInputStream(peticion);
        for (uint tag; (tag = entrada.ReadTag()) != 0;)
        {
            if (tag == 18) return entrada.ReadBytes().ToByteArray();
            entrada.SkipLastField();
        }
        return Array.Empty<byte>();
    }
}
