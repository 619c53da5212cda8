/*
 * Error number rules per product: whether a number is valid, whether the product uses numeric
 * numbers, and the number's ErrorSource.
 */
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    public interface IErrorNumberService
    {
        bool IsValidErrorNumber(string errorNumber, Product product);
        bool HasNumericErrorNumbers(Product product);
        ErrorSource GetErrorSource(string errorNumber, Product product);
    }
}
