/*
 * Validates user input by type. Email uses the DataAnnotations EmailAddressAttribute, phone uses a
 * character regex, and error numbers go to the injected error number service together with the
 * optional product, which only that branch uses.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Helper
{
    public class InputValidator : IInputValidator
    {
        private readonly IErrorNumberService _errorNumberService;
        /// <summary>
        /// Accepts only whitespace, digits and / ( ) + * # -, in any order and count, so "12 (34)
        /// 5-6" passes and any letter fails. Because an empty string also matches, phone validation
        /// rejects blank input first.
        /// </summary>
        private const string ValidateRegexPhone = @"^[\s0-9\/()+*#-]*$";

        public InputValidator(IErrorNumberService errorNumberService)
        {
            _errorNumberService = errorNumberService;
        }
        public bool Validate(string value, Models.Enums.ValidationType validationType, Models.Product product = null)
        {
            switch (validationType)
            {
                case Models.Enums.ValidationType.Email:
                    return ValidateEmail(value);
                case Models.Enums.ValidationType.Phone:
                    return ValidateByRegex(value, ValidateRegexPhone, false);
                case Models.Enums.ValidationType.ErrorNumber:
                    return _errorNumberService.IsValidErrorNumber(value, product);
                default:
                    // A ValidationType with no case here throws instead of returning false.
                    throw new ArgumentOutOfRangeException(nameof(validationType));
            }
        }

        private static bool ValidateByRegex(string value, string pattern, bool allowEmptyValue = true)
        {
            // With allowEmptyValue false, null, empty and whitespace-only values fail before the
            // regex runs.
            if (!allowEmptyValue && string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            return Regex.IsMatch(value, pattern);
        }

        private static bool ValidateEmail(string email)
        {
            // Null or empty addresses are rejected before the attribute check.
            if (string.IsNullOrEmpty(email))
            {
                return false;   
            }

            return new EmailAddressAttribute().IsValid(email);
        }
    }
}
