/*
 * Window built on PopWindow with one fixed help page address and two numbers.
 */
namespace CalvoTro.core.gbox
{
    /// <summary>
    /// 其他资源窗口.
    /// </summary>
    internal class Win4other : PopWindow
    {
        public Win4other() : base("https://help.example/box/other.html", 1080, 850)
        {
        }
    }
}
