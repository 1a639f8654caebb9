namespace TaldeNo.Enums
{
    /// <summary>
    /// App reads 1 as "a full-screen window covers the wallpaper".
    /// </summary>
    public enum FullScreenType
    {
        Activate = 1,
        Deactivate
    }
}
