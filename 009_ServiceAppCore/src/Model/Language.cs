/*
 * Key-value pair of strings that can be built only through its two-argument constructor, which
 * sets both properties.
 */
namespace ServiceApp.Core.Model
{
    public class Language
    {
        public string Languagekey { get; set; }
        public string Value { get; set; }

        public Language(string  Lkey, string  lValue)
        {
            Languagekey = Lkey;
            Value = lValue;
        }
    }
}
