/*
 * Validates a string against a ValidationType, optionally in the context of a product.
 */
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    public interface IInputValidator
    {
        bool Validate(string value, ValidationType validationType, Product product = null);
    }
}
