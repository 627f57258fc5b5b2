namespace VisuPress.CoreTypes
{
  /// <summary>
  /// Serializes the owner's state to a byte array.
  /// </summary>
  public delegate byte[] ToByteArray();
  /// <summary>
  /// Restores the owner's state from a byte array made by ToByteArray.
  /// </summary>
  public delegate void ToObject(byte[] byteArray);
}
