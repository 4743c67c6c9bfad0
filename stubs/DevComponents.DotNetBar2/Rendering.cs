// Stand-in for DevComponents DotNetBar's global renderer settings (GlobalManager and the Office
// 2007 renderer with its colour table; DevComponents.DotNetBar2, not served). Only what the
// add-in's toolbar control reads: which Office 2007 colour scheme is in use. The stand-in draws
// nothing itself; its renderer starts on the Blue scheme.
using DevComponents.DotNetBar.Rendering;

namespace DevComponents.DotNetBar
{
    public static class GlobalManager
    {
        /// <summary>The renderer the controls use; an Office 2007 renderer unless replaced.</summary>
        public static BaseRenderer Renderer { get; set; } = new Office2007Renderer();
    }
}

namespace DevComponents.DotNetBar.Rendering
{
    public enum eOffice2007ColorScheme
    {
        Blue,
        Black,
        Silver
    }

    public abstract class BaseRenderer
    {
    }

    public class Office2007Renderer : BaseRenderer
    {
        public Office2007ColorTable ColorTable { get; set; } = new Office2007ColorTable();
    }

    public class Office2007ColorTable
    {
        public eOffice2007ColorScheme InitialColorScheme { get; set; } = eOffice2007ColorScheme.Blue;
    }
}
