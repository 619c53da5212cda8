namespace ZalreLin.Packets
{
    /// <summary>
    /// A message taken from a bus device: a Peltaren packet or a device (topic) message.
    /// </summary>
    public interface IMessage
    {
        string ToString();
    }
}
