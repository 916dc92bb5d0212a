namespace WinEnumerator
{
    /// <summary>
    /// The enumerators that EnumeratorFactory hands out.
    /// </summary>
    public enum EnumeratorType
    {
        MFT, Direct, WinAPI
    }
}
