namespace galvadex.Client.COMAddin.OL.Implementation.Storage
{
    /// <summary>
    /// File operations of the add-in's storage code, so that callers can substitute them.
    /// </summary>
    public interface IFileProvider
    {
        void Delete(string path);
    }
}
