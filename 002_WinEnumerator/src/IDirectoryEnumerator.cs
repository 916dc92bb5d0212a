using System;

using WinEnumerator.Events;
using WinEnumerator.Model;

namespace WinEnumerator
{
    /// <summary>
    /// What every enumerator offers: it walks what the parameter asks for and reports each item
    /// and its progress through the events.
    /// </summary>
    public interface IDirectoryEnumerator
    {
        event OnEnumerationItemFound OnEnumerationItemFounded;

        event OnEnumerationProgress OnEnumerationProgressed;

        event EventHandler OnScanStop;

        void Enumerate(EnumerationParameter param);

        void StopEnumeration();

        bool IsStopped();

        void ReportProgress(FileEnumerationProgressEventArgs args);

        void ItemFound(FileItem item);
    }
}
