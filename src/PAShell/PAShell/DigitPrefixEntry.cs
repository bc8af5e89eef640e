/*
 * Pairs a Prefix string with an IsAllowed flag; plain data holder.
 */
namespace PAShell
{
    public class DigitPrefixEntry
    {
        public string Prefix { get; set; }
        public bool IsAllowed { get; set; }
    }
}
