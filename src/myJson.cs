namespace loginbg
{
    /// <summary>
    /// App.JJ 的类型
    /// </summary>
    public class myJson
    {
    }
}
