// Stand-in for the store's application page that CheckVersionModule reads
// (play.google.com/store/apps/details?id=<package>&hl=en): a plain page where the version the store
// holds follows the "Current Version" label. Version says which (the host's `store VERSION`
// command); unset, the store holds the running application's own version.
using System.Collections.Specialized;
using System.Net;

namespace Web
{
    public static class StorePage
    {
        public static string Version { get; set; }

        [WebPage("play.google.com/store/apps/details")]
        static string Page(NameValueCollection query)
        {
            string id = query["id"];
            if (string.IsNullOrEmpty(id))
                return null;
            id = WebUtility.HtmlEncode(id);
            string version = WebUtility.HtmlEncode(Version ?? UnityEngine.Application.version);
            return "<html><head><title>" + id + "</title></head><body><h1>" + id + "</h1>"
                + "<div><span>Current Version</span><span>" + version + "</span></div></body></html>";
        }
    }
}
