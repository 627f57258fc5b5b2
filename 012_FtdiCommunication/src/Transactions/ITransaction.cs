namespace FtdiCommunication
{
    /// <summary>
    /// What every transaction carries, whether request, response or event.
    /// </summary>
    public interface ITransaction
    {
        ushort Address { get; }
        ushort Command { get; }
        ushort MessageId { get; }
        byte[] PayloadData { get; }
    }
}
