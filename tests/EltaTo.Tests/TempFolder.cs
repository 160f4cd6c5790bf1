using System;
using System.IO;

namespace EltaTo.Tests
{
    /// <summary>A temporary folder of the test's own, deleted afterwards.</summary>
    public sealed class TempFolder : IDisposable
    {
        public readonly DirectoryInfo Directory = System.IO.Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eltato-tests-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            try { Directory.Delete(true); } catch (IOException) { }
        }
    }
}
