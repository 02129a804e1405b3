/*
 * Matches the whole string, ignoring case, against a single address pattern: a local part made of
 * dot-separated runs with no empty run, then an @, then at least two dot-separated labels that
 * each start and end with a letter or digit.
 */
using System.Text.RegularExpressions;

namespace Ixriren.Api.Common.Validators
{
    public class EmailValidator
    {
        public static bool Validate(string email)
        {
            const string MatchEmailPattern =
                @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@" +
                @"(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
            // A null email throws from Regex.IsMatch instead of returning false.
            return Regex.IsMatch(email, MatchEmailPattern, RegexOptions.IgnoreCase);
        }
    }
}
