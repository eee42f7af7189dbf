namespace Mivovan.Core.Services.Helper
{
    /// <summary>
    /// Members are 0 to 2, so Calnorex is the default value.
    /// </summary>
    public enum BookContentType
    {
        Calnorex,
        Syratix,
        Other
    }
}
