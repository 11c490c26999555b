namespace bravelia.Comm.LIN
{
    /// <summary>
    /// A LIN frame provider.
    /// </summary>
    public interface ILINProvider : IFrameProvider<LINEventArgs>
    {
    }
}
