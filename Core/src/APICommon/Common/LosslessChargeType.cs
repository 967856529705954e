/*
 * Names the lossless charge kinds; Flat is the only one.
 */
namespace APICommon.Common
{
    public enum LosslessChargeType
    {
        Flat
    }
}
