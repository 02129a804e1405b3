// Stand-in for the ModernHttpClient package (not served here): on the phone it hands requests to
// the platform's native HTTP stack; here the framework's HttpClientHandler carries them.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
