namespace PelbeTro.Photos
{
    /// <summary>
    /// Stand-in for the product's string hiding. The hidden strings stay hidden: nothing is decoded
    /// and the text comes back exactly as stored. The Leadtools replacement takes no key, so the
    /// kernel unlock in LPhoto needs no plain one.
    /// </summary>
    internal static class Crypto
    {
        public static string GetString(string hidden)
        {
            return hidden;
        }
    }
}
