/*
 * Names which application window a JavaScript call runs in.
 */
namespace BrariTia.ClientEnum
{
    /// <summary>
    /// 执行JS的窗口
    /// </summary>
    public enum ExecJsWindow
    {
        MainWindow = 0,
        CallWindow = 1,
        ImWindow = 2,
        PubWindow = 3,
    }
}
