// Replacement for Codeplex.Data.DynamicJson (not served here), handing on to Newtonsoft.Json:
// objects become dynamic members, arrays object[], values their .NET value.
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Codeplex.Data
{
    public class DynamicJson : DynamicObject
    {
        private readonly JObject json;

        private DynamicJson(JObject json)
        {
            this.json = json;
        }

        public static dynamic Parse(string text)
        {
            return Convert(JToken.Parse(text));
        }

        private static object Convert(JToken token)
        {
            if (token is JObject item) return new DynamicJson(item);
            if (token is JArray array) return array.Select(Convert).ToArray();
            return ((JValue)token).Value;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var found = json.TryGetValue(binder.Name, out var token);
            result = found ? Convert(token) : null;
            return found;
        }
    }
}
