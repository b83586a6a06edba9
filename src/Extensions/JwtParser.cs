/*
 * Turns the payload of a JWT into claims. The second dot-separated segment is base64url-decoded
 * and read as a JSON object. A role entry is split first so each role becomes its own claim, then
 * every remaining entry becomes a claim.
 */
using System.Security.Claims;
using System.Text.Json;

namespace CustomerPortal.Client.Extensions;

public static class JwtParser
{
    public static IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
    {
        List<Claim> claims = new List<Claim>();
        // Index 1 is the payload; a token with no dot throws IndexOutOfRangeException here.
        Dictionary<string, object>? keyValuePairs = JsonSerializer.Deserialize<Dictionary<string, object>>
                        (ParseBase64WithoutPadding(jwt.Split('.')[1]));
        if (keyValuePairs is null)
        {
            return claims;
        }

        ExtractRolesFromJwt(claims, keyValuePairs);

        // Role extraction already removed the role key, so the roles are not added again as one
        // raw string.
        claims.AddRange(keyValuePairs.Select(kvp => new Claim(kvp.Key, kvp.Value.ToString() ?? string.Empty)));

        return claims;
    }

    private static void ExtractRolesFromJwt(List<Claim> claims, IDictionary<string, object> keyValuePairs)
    {
        _ = keyValuePairs.TryGetValue(ClaimTypes.Role, out object? roles);
        if (roles is null)
        {
            return;
        }

        // An array value such as ["a","b"] arrives as its raw JSON text; stripping the brackets
        // and splitting on commas gives "a" and "b" with quotes, which are trimmed below.
        string[]? parsedRoles = roles.ToString()?.Trim().TrimStart('[').TrimEnd(']').Split(',');

        // Each role is unquoted, the single one of a one-element array too.
        if (parsedRoles?.Length > 1)
        {
            foreach (string parsedRole in parsedRoles)
            {
                claims.Add(new Claim(ClaimTypes.Role, parsedRole.Trim('"')));
            }
        }
        else if (parsedRoles is not null)
        {
            claims.Add(new Claim(ClaimTypes.Role, parsedRoles[0].Trim('"')));
        }

        keyValuePairs.Remove(ClaimTypes.Role);
    }

    private static byte[] ParseBase64WithoutPadding(string base64)
    {
        // Token segments are base64url: "-" and "_" stand for "+" and "/", and the padding is left
        // out. A length of 2 mod 4 needs "==" and 3 mod 4 needs "=".
        base64 = base64.Replace('-', '+').Replace('_', '/');
        switch (base64.Length % 4)
        {
            case 2:
                base64 += "==";
                break;
            case 3:
                base64 += "=";
                break;
        }
        // A length of 1 mod 4 gets no padding, and FromBase64String throws FormatException.
        return Convert.FromBase64String(base64);
    }
}
