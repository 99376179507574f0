namespace Infrastructure.Shared.Helpers
{
    /// <summary>
    /// Holds no members; nothing here can be called.
    /// </summary>
    public class NameUtils
    {
    }
}
