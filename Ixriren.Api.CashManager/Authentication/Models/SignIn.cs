/*
 * Sign-in form posted by LoginApi, with a check that lists the names of the fields that fail.
 */
using Ixriren.Api.Common.Validators;
using System.Collections.Generic;

namespace Ixriren.Api.CashManager.Authentication.Models
{
    public class SignIn
    {
        public string username { get; set; }
        public string password { get; set; }
        public string grant_type { get; set; }


        /// <summary>
        /// Returns an empty list when both fields pass, and grant_type is not checked. Example:
        /// password " ab " trims to length 2 and yields ["password"].
        /// </summary>
        public List<string> Validate()
        {
            var validate = new List<string>();

            if (username == null || username.Trim().Length == 0 || !EmailValidator.Validate(username))
            {
                validate.Add(nameof(username));
            }
            if (password == null || password.Trim().Length < 3)
            {
                validate.Add(nameof(password));
            }
            return validate;
        }
    }
}
