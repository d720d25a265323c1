using OpenAI;
using OpenAI.Chat;
using EvveDor.Framework;

namespace EvveDor.Utilities
{
    public static class ChatGPT
    {
        public static Response Chat(string sentence, string APIKEY)
        {
            ChatClient client = new ChatClient(model: "gpt-3.5-turbo", APIKEY);
            ChatCompletion choice = client.CompleteChat(sentence);
            var content = choice.Content[0].Text;
            var res = new Response { IsSuccess = true, Value = content };
            return res;
        }
    }
}
