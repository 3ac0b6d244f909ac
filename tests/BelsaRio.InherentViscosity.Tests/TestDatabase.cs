using BelsaRio.InherentViscosity.Data.Contexts;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

// The database a DataContext opens is process-wide state (see TestDatabase), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelsaRio.InherentViscosity.Tests
{
    /// <summary>
    /// A fresh database for a test that opens one:
    /// <code>using var database = TestDatabase.Fresh();</code>
    /// after which <c>new DataContext()</c>, and so every service, opens a new file that the
    /// program's own data start-up has created and seeded. This project's App.config names the file
    /// in the folder of the "DataDirectory" AppDomain value, which Fresh sets to a new temporary
    /// folder. On a processor other than x64 the test is skipped, since SQLite's native library
    /// ships for x64 only.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        private TestDatabase(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; }

        public string FilePath => Path.Combine(Folder, "InherentViscosity.db");

        public static TestDatabase Fresh()
        {
            Assert.SkipWhen(RuntimeInformation.ProcessArchitecture != Architecture.X64,
                $"SQLite's native library (System.Data.SQLite.Core) ships for x64 only; this process is {RuntimeInformation.ProcessArchitecture}.");

            var database = new TestDatabase(Path.Combine(Path.GetTempPath(), "HaikuFlowTests", Guid.NewGuid().ToString("N")));
            Directory.CreateDirectory(database.Folder);
            AppDomain.CurrentDomain.SetData("DataDirectory", database.Folder);
            database.Restart();
            return database;
        }

        /// <summary>
        /// Runs the program's data start-up (DataContext's initializer) on this database again, as
        /// the next start of the program would. EF runs it by itself only once per process.
        /// </summary>
        public void Restart()
        {
            using (var context = new DataContext())
            {
                context.Database.Initialize(force: true);
            }
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
                // A file still open is left to the temporary folder's own clean-up.
            }
        }
    }
}
