// Stand-in for the app-content page that the promoted-app ads ask for an app's title and icon
// (content.example/Scr/home_ads.php?locale=&alias=&platform=&hash=): it checks the hash (MD5 of alias +
// platform + locale + salt) and answers {"image": icon URL, "title": name} for the aliases kept in
// content.example/Scr/home_ads.json (alias: title); the icons are the data files
// content.example/Icons/<alias>.png. A wrong hash or an unknown alias is a 404.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Json;

namespace Web
{
    static class HomeAds
    {
        const string salt = "HASH_SALT_PLACEHOLDER";

        [WebPage("content.example/Scr/home_ads.php")]
        static string Page(NameValueCollection query)
        {
            string alias = query["alias"], platform = query["platform"], locale = query["locale"];
            if (alias == null || platform == null || locale == null || query["hash"] != WebServer.Md5(alias + platform + locale + salt))
                return null;
            var titles = JsonSerializer.Deserialize<Dictionary<string, string>>(WebServer.ReadData("content.example/Scr/home_ads.json"));
            if (!titles.TryGetValue(alias, out string title))
                return null;
            return JsonSerializer.Serialize(new Dictionary<string, string> { { "image", "https://content.example/Icons/" + alias + ".png" }, { "title", title } });
        }
    }
}
