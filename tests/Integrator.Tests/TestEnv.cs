/*
 * Helpers shared by the integrator tests: paths to test data beside the test binaries, a unique
 * temporary folder, a free loopback port, and a SQLite results database built from the sample
 * script.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Mono.Data.Sqlite;

namespace Integrator.Tests
{
    internal static class TestEnv
    {
        public static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "IntegratorTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        // a free port on 127.0.0.1 (the Orion stand-in takes it and the next two)
        public static int FreePort()
        {
            // Port 0 makes the OS choose a free port; stopping the listener releases it for the
            // caller to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // the PIMS results database of the sample script, with an optional change after it
        public static string CreateResultsDatabase(string folder, string change = null)
        {
            string database = Path.Combine(folder, "PimsResults.db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + database + ";Enlist=N"))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    // The script and the optional change run as one command text, so the change
                    // applies after all of the script's statements; a null change adds nothing.
                    command.CommandText = File.ReadAllText(Data("PimsResults.sql")) + (change ?? "");
                    command.ExecuteNonQuery();
                }
            }
            return database;
        }
    }
}
