// Stand-in for the promotion server's popular_notify.php that HomeChildrenAdsData names
// (promo.example/Scr/popular_notify.php?alias=&platform=&hash=): it checks the hash (MD5 of alias +
// platform + salt) and answers, as plain text, the URL of the game's icon kept in
// promo.example/icons/<alias>.png, or nothing for a game it has no icon for. A wrong hash is a 404.
using System.Collections.Specialized;
using System.IO;

namespace Web
{
    static class PopularNotify
    {
        const string salt = "YOUR_HASH_SALT";

        [WebPage("promo.example/Scr/popular_notify.php")]
        static string Page(NameValueCollection query)
        {
            string alias = query["alias"], platform = query["platform"];
            if (alias == null || platform == null || query["hash"] != WebServer.Md5(alias + platform + salt))
                return null;
            string icon = "promo.example/icons/" + alias + ".png";
            return File.Exists(Path.Combine(WebServer.Root, icon)) ? "https://" + icon : "";
        }
    }
}
