/*
 * Names the currency definition kinds; NoSpecifics is the only one.
 */
namespace APICommon.Common
{
    public enum CurrencyDefinitionTypes
    {
        NoSpecifics
    }
}
