using Newtonsoft.Json.Linq;

namespace CustomerPortal.Application.Shared.Language;

public class LanguageHelper
{
    /// <summary>
    /// Flattens nested JSON texts into dotted keys: {"A":{"B":"x"}} gives "A.B" = "x".
    /// </summary>
    public IReadOnlyDictionary<string, string> ParseLanguageToDictionary(string json)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var value in JToken.Parse(json).SelectTokens("$..*").OfType<JValue>())
        {
            result[value.Path] = value.ToString();
        }

        return result;
    }
}
