// Stand-in for the mediation-rules page that AdsSettings.GetRemoteUrl names
// (promo.example/Scr/getmediationrules.php?platform=&bundle=&hash=[&country=]): it checks the hash
// (MD5 of bundle + platform + salt) and answers the rules kept for the platform in
// promo.example/Scr/mediationrules/<platform>.json, with the country asked for as Location.
// A wrong hash or a platform without rules is a 404.
using System.Collections.Specialized;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Web
{
    static class MediationRules
    {
        const string salt = "MEDIATION_HASH_SALT";

        [WebPage("promo.example/Scr/getmediationrules.php")]
        static string Page(NameValueCollection query)
        {
            string platform = query["platform"], bundle = query["bundle"];
            if (platform == null || bundle == null || query["hash"] != WebServer.Md5(bundle + platform + salt))
                return null;
            string rules = WebServer.ReadData("promo.example/Scr/mediationrules/" + platform + ".json");
            if (rules == null || string.IsNullOrEmpty(query["country"]))
                return rules;
            JsonNode answer = JsonNode.Parse(rules);
            answer["Location"] = query["country"];
            return answer.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }
    }
}
