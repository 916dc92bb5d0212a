/*
 * Maps an EnumeratorType to an implementation. MFT gives MFTEnumerator, and both Direct and WinAPI
 * give DirectEnumerator. Any other value falls through the switch and returns null.
 */
namespace WinEnumerator
{
    public static class EnumeratorFactory
    {
        public static IDirectoryEnumerator GetEnumerator(EnumeratorType type)
        {
            IDirectoryEnumerator enumerator = null;
            switch (type)
            {
                case EnumeratorType.MFT:
                    enumerator = new MFTEnumerator();
                    break;
                case EnumeratorType.Direct:
                    enumerator = new DirectEnumerator();
                    break;
                case EnumeratorType.WinAPI:
                    enumerator = new DirectEnumerator();
                    break;
            }
            return enumerator;
        }
    }
}
