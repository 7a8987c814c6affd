// Test helper: a fresh game through the host, as `dotnet run --project host` starts it, in its own data folder.
using System;
using System.IO;
using System.Reflection;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Tests share one process and the game's statics, which is why parallel runs are turned off
    /// for the assembly.
    /// </summary>
    public sealed class Play : IDisposable
    {
        public readonly string DataDir = Directory.CreateTempSubdirectory("gymnast-test").FullName;
        readonly StringWriter m_Errors = new StringWriter();
        readonly TextWriter m_OldErrors = Console.Error;
        readonly string m_OldHome = Environment.GetEnvironmentVariable("HOME");

        public Play()
        {
            // Points the game's saves and prefs at this test's own folder.
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            // the user's home (where replays are exported, on the Desktop) is the test's own folder too
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Directory.CreateDirectory(Path.Combine(DataDir, "Desktop"));
            // Whatever the game writes to standard error ends up in Errors.
            Console.SetError(m_Errors);
            // the game's statics as a new process has them
            SelectedLevel.desiredGameState = GameState.None;
            SelectedLevel.levelName = "";
            SelectedLevel.levelData = "";
            SelectedLevel.isUserLevel = false;
            SelectedLevel.isEditingLevel = false;
            SelectedLevel.levelSet = null;
            SelectedLevel.levelIdx = 0;
            SelectedLevel.isArena = false;
            // CurrentPayload and LastMenu are private, so they are reset by reflection.
            const BindingFlags statics = BindingFlags.Static | BindingFlags.NonPublic;
            typeof(MenuManager).GetField("CurrentPayload", statics).SetValue(null, null);
            typeof(MenuManager).GetField("LastMenu", statics).SetValue(null, MenuManager.MenuSemantic.MainMenu);
            PlayerSave.Current = null;
            InputOwner.ClearAll();
            // Started last, so the first scene sees the reset statics.
            HostApp.Start();
        }

        // Runs the host's commands in order; fails on a command's error line. Returns what the last one printed.
        public string Do(params string[] commands)
        {
            string output = "";
            foreach (string command in commands)
            {
                output = HostApp.Execute(command);
                // Stops at the first failing command, naming the command and its output.
                Assert.False(output.StartsWith("error:"), command + " -> " + output);
            }
            return output;
        }

        public string Screen() => HostApp.Execute("screen");

        // What the scripts logged as errors (exceptions in magic methods included).
        public string Errors => m_Errors.ToString();

        public string[] Files(string folder) =>
            Directory.Exists(Path.Combine(DataDir, folder)) ? Directory.GetFiles(Path.Combine(DataDir, folder)) : new string[0];

        public void Dispose()
        {
            // Puts back what the constructor replaced, though GAME_DATA_DIR is cleared rather than
            // restored.
            Console.SetError(m_OldErrors);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", null);
            Environment.SetEnvironmentVariable("HOME", m_OldHome);
            Directory.Delete(DataDir, true);
        }
    }
}
