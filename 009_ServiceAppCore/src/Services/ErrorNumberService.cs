using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Services
{
    public class ErrorNumberService : IErrorNumberService
    {
        /// <summary>
        /// The property builds a new dictionary on every access, and GetErrorSource reads it once
        /// per source tried. Every ErrorSource a product lists needs a key here, or the lookup
        /// throws KeyNotFoundException.
        /// </summary>
        private static IDictionary<ErrorSource, string> RegexPatterns => new Dictionary<ErrorSource, string>
        {
            { ErrorSource.MMC, @"^([0-9]+)([.][0-9]+)*" },
            { ErrorSource.TruControl, @"^[a-f|A-F|0-9]{4}( |\.)?[a-f|A-F|0-9]{4}$" },
            { ErrorSource.AM_HMI, @"^[0-9]*$" },
            { ErrorSource.AM_DESKTOP, @"^[0-9]*$" },
            { ErrorSource.AM_TITP, @"^[A-Z]{3,4}(-)[0-9]{5}$" }
        };

        public bool IsValidErrorNumber(string errorNumber, Product product)
        {
            // The default ErrorSource value means no pattern matched.
            return GetErrorSource(errorNumber, product) != default(ErrorSource);
        }

        public bool HasNumericErrorNumbers(Product product)
        {
            if (product?.ErrorSources is null)
            {
                return false;
            }

            return product.ErrorSources.Any(source => source == ErrorSource.AM_HMI || source == ErrorSource.AM_DESKTOP);
        }

        /// <summary>
        /// Products without sources fall back to MMC only. Sources are tried in the product's order
        /// and the first match wins. The literal space in the TruControl pattern is matched,
        /// so "1234 5678" matches it.
        /// </summary>
        public ErrorSource GetErrorSource(string errorNumber, Product product)
        {
            return
                (product?.ErrorSources ?? new[] { ErrorSource.MMC })
                .FirstOrDefault(source => Regex.IsMatch(errorNumber, RegexPatterns[source]));
        }
    }
}
