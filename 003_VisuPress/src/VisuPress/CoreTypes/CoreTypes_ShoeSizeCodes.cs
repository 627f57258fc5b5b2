/*
 * Declares a delegate that turns a ShoeSizeCodes value into a string.
 */
namespace VisuPress.CoreTypes
{
    public delegate string ConvertShoeSizeCodes(ShoeSizeCodes shoeSizeCodesObjectToConvert);
}
