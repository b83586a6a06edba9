/*
 * Checks the password rule helpers and the JWT payload parser with fixed inputs. Token builds a
 * three-part token string whose middle part is base64url JSON, so the parser can be fed any
 * payload.
 */
using System.Security.Claims;
using System.Text;
using CustomerPortal.Client.Extensions;

namespace CustomerPortal.Client.Tests;

public class RulesTests
{
    /// <summary>
    /// The payload is base64url-encoded: padding is trimmed, and '+' and '/' become '-' and '_'.
    /// The outer parts are fixed letters.
    /// </summary>
    public static string Token(string payloadJson) =>
        "h." + Convert.ToBase64String(Encoding.UTF8.GetBytes(payloadJson)).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".s";

    [Fact]
    public void Password_rules_name_each_unmet_rule_and_their_mirror_each_met_one()
    {
        Assert.Equal(new[] { "PASSWORD_REQUIRED" }, RegisterExtension.PasswordStrength(" ").Select(e => e.Error));
        // A three-character password of lowercase letters and a digit fails length, uppercase and
        // special-character rules, in that order.
        Assert.Equal(new[] { "AT_LEAST_6", "AT_LEAST_ONE_UPPER", "AT_LEAST_ONE_SPECIAL" }, RegisterExtension.PasswordStrength("ab1").Select(e => e.Error));
        Assert.Empty(RegisterExtension.PasswordStrength("Abcde1_"));
        // The reverse check lists the rules that are met, here lowercase and digit.
        Assert.Equal(new[] { "AT_LEAST_ONE_LOWER", "AT_LEAST_ONE_DIGIT" }, RegisterExtension.ReversePasswordStrength("ab1").Select(e => e.Error));
        Assert.All(RegisterExtension.ReversePasswordStrength("Abcde1_"), e => Assert.False(e.IsError));
        Assert.Equal("", RegisterExtension.PasswordMatch("Abc1!", "Abc1!"));
        // A mismatch in letter case alone still gives a non-empty message.
        Assert.NotEmpty(RegisterExtension.PasswordMatch("Abc1!", "abc1!"));
    }

    [Fact]
    public void Jwt_payload_gives_roles_from_an_array_or_a_single_value_and_reads_base64url()
    {
        // A role array gives one claim per element, and the numeric exp becomes the string claim
        // "1".
        var several = JwtParser.ParseClaimsFromJwt(Token($"{{\"{ClaimTypes.Role}\":[\"Admin\",\"User\"],\"exp\":1}}")).ToList();
        Assert.Equal(new[] { "Admin", "User" }, several.Where(c => c.Type == ClaimTypes.Role).Select(c => c.Value));
        Assert.Equal("1", several.Single(c => c.Type == "exp").Value);
        // A one-element array still gives a single role claim.
        var one = JwtParser.ParseClaimsFromJwt(Token($"{{\"{ClaimTypes.Role}\":[\"Admin\"]}}"));
        Assert.Equal("Admin", one.Single(c => c.Type == ClaimTypes.Role).Value);

        // "??>" and "???" encode to base64 with "+" and "/", which base64url writes as "-" and "_".
        var single = JwtParser.ParseClaimsFromJwt(Token($"{{\"{ClaimTypes.Role}\":\"SuperAdmin\",\"name\":\"??>???\"}}")).ToList();
        Assert.Equal("SuperAdmin", single.Single(c => c.Type == ClaimTypes.Role).Value);
        Assert.Equal("??>???", single.Single(c => c.Type == "name").Value);
    }
}
