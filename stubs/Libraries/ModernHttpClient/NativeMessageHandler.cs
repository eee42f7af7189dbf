// Stand-in for ModernHttpClient's NativeMessageHandler (package not served). On a device it hands
// requests to the platform's native HTTP stack; here the managed HttpClientHandler does the work.
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
    }
}
