using System;

namespace torvelia.Client.ToolbarUi.Utilities
{
    /// <summary>
    /// Holds an object and hands out copies of it, each released with the container given.
    /// </summary>
    public interface ICopyObjects<T>
    {
        T GetCopy(IDisposable container);
    }
}
