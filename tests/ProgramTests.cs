/*
 * Runs the built Program.dll with dotnet as a separate process and checks its standard output and
 * exit code against small SQLite databases. MakeDatabase writes an items table with two rows into
 * a temporary folder, and Run passes the arguments, asserts the exit code and returns the output.
 * xUnit makes a new class instance for each test, so each test gets its own folder, and Dispose
 * deletes it. Queries are passed with hyphens where spaces go.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ConsoleApplication1.Tests
{
    // Each test starts the built program as its own process, since its error paths end with
    // Environment.Exit, on SQLite files that stubs/ reads in place of SQL Server.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Two columns of two rows, each value on its own line, row by row.
        /// </summary>
        private const string Rows = "1\npan\n2\nleche\n";
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        [Fact]
        public void Mode8CopiesQueriesAndDeletesTheCopyAndItsLog()
        {
            string from = MakeDatabase("from.mdf");
            string to = Path.Combine(folder, "to.mdf");
            // An empty log beside the copy's path lets the test see that mode 8 removes it too.
            File.WriteAllText(Path.Combine(folder, "to_log.ldf"), "");
            string server = Path.Combine(folder, "sqlservr");
            // A copy of sleep named sqlservr gives a running process by that name, which the run
            // must leave alive.
            File.Copy("/bin/sleep", server);

            // A SQL Server in another session, as services run, is left running.
            using (Process service = Process.Start("setsid", new string[] { "-w", server, "60" }))
            {
                // Arguments are the mode, source file, copy path, query and the number of columns
                // to print per row.
                Assert.Equal(Rows, Run(0, "8", from, to, "SELECT-id,name-FROM-items", "2"));
                Assert.False(service.HasExited);
                // Killing the whole tree ends both setsid, which waits on its child, and the sleep
                // copy.
                service.Kill(true);
            }
            Assert.False(File.Exists(to));
            Assert.False(File.Exists(Path.Combine(folder, "to_log.ldf")));
            Assert.True(File.Exists(from));
        }

        [Fact]
        public void Mode9QueriesTheCatalogFileInTheServerFolder()
        {
            MakeDatabase("shop.mdf");

            Assert.Equal(Rows, Run(0, "9", folder, "shop", "SELECT-*-FROM-items", "2"));
        }

        [Fact]
        public void Mode7PrintsTrueForAFileAndForAServerCatalog()
        {
            string file = MakeDatabase("shop.mdf");

            Assert.Equal("True\n", Run(0, "7", "8", file));
            Assert.Equal("True\n", Run(0, "7", "9", folder, "shop"));
        }

        [Fact]
        public void ARejectedQueryPrintsItWithSpacesAndExitsWithMinus2()
        {
            MakeDatabase("shop.mdf");

            // The exit code -2 is seen as 254, its low byte.
            Assert.Equal("Error de lectura de datos querry:SELECT * FROM missing\n", Run(254, "9", folder, "shop", "SELECT-*-FROM-missing", "2"));
        }

        [Fact]
        public void ADatabaseThatCannotBeOpenedFailsTheConnection()
        {
            // 255 is -1; EndsWith allows other output before the message. The missing file fails
            // because the connection opens read-write without creating it.
            Assert.EndsWith("Error de conexion con la db\n", Run(255, "9", folder, "none", "SELECT-1", "1"));
            Assert.EndsWith("False\n", Run(0, "7", "8", Path.Combine(folder, "none.mdf")));
        }

        [Fact]
        public void ColumnsPastTheQueryPrintEmptyLinesAndFewerPrintOnlyTheFirst()
        {
            MakeDatabase("shop.mdf");

            // With 3 columns, each row gets an empty third line; with 1, only the id is printed.
            Assert.Equal("1\npan\n\n2\nleche\n\n", Run(0, "9", folder, "shop", "SELECT-*-FROM-items", "3"));
            Assert.Equal("1\n2\n", Run(0, "9", folder, "shop", "SELECT-*-FROM-items", "1"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string MakeDatabase(string name)
        {
            string path = Path.Combine(folder, name);
            // Without pooling, no pooled handle keeps the file open once the block ends.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE items (id INTEGER, name TEXT); INSERT INTO items VALUES (1, 'pan'), (2, 'leche');";
                command.ExecuteNonQuery();
            }
            return path;
        }

        private static string Run(int expectedCode, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
            foreach (string arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                // Reading all output before waiting keeps a full pipe from blocking the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(expectedCode, process.ExitCode);
                return output;
            }
        }
    }
}
