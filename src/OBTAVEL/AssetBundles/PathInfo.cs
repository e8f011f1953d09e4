namespace OBTAVEL
{
    /// <summary>
    /// The path of an asset bundle: a postfix, with a prefix or a unique flag.
    /// </summary>
    public class PathInfo
    {
        public readonly string prefix;
        public readonly string postfix;
        public readonly bool unique = true;

        public PathInfo(string postfix, bool unique = true)
        {
            this.postfix = postfix;
            this.unique = unique;
        }

        public PathInfo(string prefix, string postfix)
        {
            this.prefix = prefix;
            this.postfix = postfix;
        }
    }
}
