namespace VisuPress.Extensions
{
    /// <summary>
    /// Marks a type whose properties carry BitFieldInfo attributes, so that the BitFieldExtension
    /// methods can pack it into a 64-bit value.
    /// </summary>
    public interface IBitField
    {
    }
}
