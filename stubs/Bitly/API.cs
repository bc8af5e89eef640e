// Stand-in for the outside bit.ly API helper (static class API in the global namespace). The bit.ly web service is
// not contacted: nothing is shortened, expanded or looked up, and the given URL comes back unchanged.
public static class API
{
    public static string Bit(string login, string apiKey, string url, string method)
    {
        return url;
    }
}
