/*
 * Data-annotation validator for e-mail addresses. Blank input passes, and any other value must be
 * matched by the pattern over its whole length rather than merely contain a match.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Intel.OBRORIO.AccountManagement
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class OBRORIOEmailAddressAttribute : DataTypeAttribute
    {
        private readonly Regex regex = new Regex(@"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*", RegexOptions.Compiled);

        public OBRORIOEmailAddressAttribute() : base(DataType.EmailAddress)
        {
        }

        public override bool IsValid(object value)
        {
            string stringToValidate = Convert.ToString(value, CultureInfo.CurrentCulture);
            
            // Treat null value as valid
            if (string.IsNullOrWhiteSpace(stringToValidate))
            {
                return true;
            }

            Match matcher = regex.Match(stringToValidate);

            // Ensure that the value matches exactly
            return matcher.Success && matcher.Index == 0 && matcher.Length == stringToValidate.Length;
        }
    }
}
