/*
 * Sends one prompt to a gpt-3.5-turbo chat client and wraps the reply text in a success Response.
 */
using OpenAI;
using OpenAI.Chat;
using EvveDor.Framework;

namespace EvveDor.Utilities
{
    public static class ChatGPT
    {
        public static Response Chat(string sentence, string APIKEY)
        {
            // El servicio por omisión es el de OpenAI; el ajuste OpenAIEndpoint apunta a otro compatible
            var endpoint = System.Configuration.ConfigurationManager.AppSettings["OpenAIEndpoint"];
            ChatClient client = string.IsNullOrEmpty(endpoint) ? new ChatClient(model: "gpt-3.5-turbo", APIKEY)
                : new ChatClient("gpt-3.5-turbo", new System.ClientModel.ApiKeyCredential(APIKEY), new OpenAIClientOptions { Endpoint = new System.Uri(endpoint) });
            ChatCompletion choice = client.CompleteChat(sentence);
            // Only the first content part's text is returned; any further parts are dropped.
            var content = choice.Content[0].Text;
            // IsSuccess is always true here; an exception from CompleteChat is not caught and
            // reaches the caller.
            return new Response { IsSuccess = true, Value = content };
        }
    }
}
