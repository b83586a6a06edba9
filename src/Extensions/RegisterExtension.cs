/*
 * Checks a password against five independent rules: length at least 6, an ASCII uppercase letter,
 * an ASCII lowercase letter, a digit, and a non-word character or underscore. Each rule has a
 * fixed code and Order. PasswordStrength yields one ErrorModel per failed rule and
 * ReversePasswordStrength one per passed rule. PasswordMatch returns a message or an empty string.
 */
using CustomerPortal.Client.Models;
using System.Text.RegularExpressions;

namespace CustomerPortal.Client.Extensions;

public class RegisterExtension
{
    public static IEnumerable<ErrorModel> PasswordStrength(string pw)
    {
        // A blank or whitespace-only password yields only PASSWORD_REQUIRED with Order 0, because
        // yield break skips every later rule.
        if (string.IsNullOrWhiteSpace(pw))
        {
            yield return new ErrorModel()
            {
                Error = "PASSWORD_REQUIRED",
                IsError = true,
                Order = 0
            };
            yield break;
        }

        // Rules do not stop each other, so "abc" yields AT_LEAST_6, AT_LEAST_ONE_UPPER,
        // AT_LEAST_ONE_DIGIT and AT_LEAST_ONE_SPECIAL.
        if (pw.Length < 6)
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_6",
                IsError = true,
                Order = 1
            };
        }

        // Each match has a one-second timeout; exceeding it throws RegexMatchTimeoutException
        // while the caller enumerates.
        if (!Regex.IsMatch(pw, "[A-Z]", RegexOptions.None, TimeSpan.FromSeconds(1)))
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_ONE_UPPER",
                IsError = true,
                Order = 2
            };
        }

        if (!Regex.IsMatch(pw, "[a-z]", RegexOptions.None, TimeSpan.FromSeconds(1)))
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_ONE_LOWER",
                IsError = true,
                Order = 3
            };
        }

        if (!Regex.IsMatch(pw, "[0-9]", RegexOptions.None, TimeSpan.FromSeconds(1)))
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_ONE_DIGIT",
                IsError = true,
                Order = 4
            };
        }

        // The underscore is listed explicitly because \W alone does not match it.
        if (!Regex.IsMatch(pw, @"[\W_]", RegexOptions.None, TimeSpan.FromSeconds(1)))
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_ONE_SPECIAL",
                IsError = true,
                Order = 5
            };
        }
    }

    public static IEnumerable<ErrorModel> ReversePasswordStrength(string pw)
    {
        // Mirrors PasswordStrength with IsError false. Blank input yields one entry with an empty
        // Error and Order 0. Otherwise each passed rule yields its code, so "Abcdef1!" yields all
        // five.
        if (string.IsNullOrWhiteSpace(pw))
        {
            yield return new ErrorModel()
            {
                Error = "",
                IsError = false,
                Order = 0
            };
            yield break;
        }

        if (pw.Length >= 6)
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_6",
                IsError = false,
                Order = 1
            };
        }

        if (Regex.IsMatch(pw, "[A-Z]", RegexOptions.None, TimeSpan.FromSeconds(1)))
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_ONE_UPPER",
                IsError = false,
                Order = 2
            };
        }

        if (Regex.IsMatch(pw, "[a-z]", RegexOptions.None, TimeSpan.FromSeconds(1)))
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_ONE_LOWER",
                IsError = false,
                Order = 3
            };
        }

        if (Regex.IsMatch(pw, "[0-9]", RegexOptions.None, TimeSpan.FromSeconds(1)))
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_ONE_DIGIT",
                IsError = false,
                Order = 4
            };
        }

        if (Regex.IsMatch(pw, @"[\W_]", RegexOptions.None, TimeSpan.FromSeconds(1)))
        {
            yield return new ErrorModel()
            {
                Error = "AT_LEAST_ONE_SPECIAL",
                IsError = false,
                Order = 5
            };
        }
    }

    public static string PasswordMatch(string pwField, string arg)
    {
        // A null first argument never counts as a mismatch; any other difference, including a null
        // arg, returns the mismatch message.
        if (pwField is not null && pwField != arg)
        {
            return "Lösenorden matchar inte";
        }

        return string.Empty;
    }
}
