/*
 * Enumerates HTTP verbs; GET, POST and PUT are aliases of Get, Post and Put.
 */
namespace ZalviRia.ServiceContracts.Data
{
    public enum HttpMethod
    {
        Get,
        Post,
        Put,
        Delete,
        GET = Get,
        POST = Post,
        PUT = Put
    }
}
