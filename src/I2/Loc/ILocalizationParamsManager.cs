/*
 * Supplies a text value for a named localization parameter.
 */
using I2.Loc;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }
}
