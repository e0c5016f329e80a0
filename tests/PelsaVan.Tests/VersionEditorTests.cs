/*
 * Runs the VersionEditor console program through reflection against temporary projects, then
 * checks what it prints and how it rewrites Properties/AssemblyInfo.cs. Each project gets one
 * source file whose time stamp is set newer or older than the info file, and that choice decides
 * whether a version bump happens. An optional second argument, "Release", bumps the third version
 * number as well.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace PelsaVan.Tests
{
    public class VersionEditorTests
    {
        // A project folder whose path holds a drive mark, as the program expects.
        static string MakeProject(string assemblyInfo, bool sourceNewer)
        {
            // A fresh GUID folder keeps each test's project apart from the others.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "C:\\proj");
            Directory.CreateDirectory(Path.Combine(dir, "Properties"));
            var info = Path.Combine(dir, "Properties", "AssemblyInfo.cs");
            File.WriteAllText(info, assemblyInfo);
            var source = Path.Combine(dir, "A.cs");
            File.WriteAllText(source, "class A { }");
            File.SetLastWriteTime(info, new DateTime(2020, 1, 1));
            // The source's time stamp alone decides between bumping the version and only reporting
            // the last update time.
            File.SetLastWriteTime(source, sourceNewer ? new DateTime(2021, 2, 3, 4, 5, 6) : new DateTime(2019, 1, 1));
            return dir;
        }

        /// <summary>
        /// Main is static and non-public, so it is found through reflection. Console.Out is
        /// redirected to capture its output and restored in finally even when Invoke throws.
        /// </summary>
        static string Run(params string[] args)
        {
            var main = Assembly.Load("VersionEditor").GetType("PelsaVan.VersionEditor")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            var output = new StringWriter();
            var original = Console.Out;
            Console.SetOut(output);
            try { main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(original); }
            return output.ToString().Trim();
        }

        const string Info = "[assembly: AssemblyConfiguration(\"\")]\n[assembly: AssemblyFileVersion(\"1.2.3.4\")]\n";

        static string ReadInfo(string dir) => File.ReadAllText(Path.Combine(dir, "Properties", "AssemblyInfo.cs"));

        [Fact]
        public void NewerSourceBumpsTheLastNumberAndStampsDebug()
        {
            var dir = MakeProject(Info, sourceNewer: true);
            // A newer source bumps only the last number, 4 to 5, and stamps DEBUG with the
            // source's write time.
            Assert.Equal("VERSION UPDATE v1.2.3.5", Run(dir));
            var text = ReadInfo(dir);
            Assert.Contains("AssemblyConfiguration(\"DEBUG " + new DateTime(2021, 2, 3, 4, 5, 6) + "\")", text);
            Assert.Contains("AssemblyFileVersion(\"1.2.3.5\")", text);
        }

        [Fact]
        public void ReleaseBumpsTheThirdAndLastNumbers()
        {
            var dir = MakeProject(Info, sourceNewer: true);
            // Release bumps the third number, 3 to 4, and the last, 4 to 5, and stamps RELEASE
            // instead.
            Assert.Equal("VERSION UPDATE v1.2.4.5", Run(dir, "Release"));
            var text = ReadInfo(dir);
            Assert.Contains("AssemblyConfiguration(\"RELEASE " + new DateTime(2021, 2, 3, 4, 5, 6) + "\")", text);
            Assert.Contains("AssemblyFileVersion(\"1.2.4.5\")", text);
        }

        [Fact]
        public void NothingNewerLeavesTheFileAlone()
        {
            var dir = MakeProject(Info, sourceNewer: false);
            // With no newer source the info file's time is printed and the file is left byte for
            // byte the same.
            Assert.Equal("LAST UPDATE TIME " + new DateTime(2020, 1, 1), Run(dir));
            Assert.Equal(Info, ReadInfo(dir));
        }

        [Fact]
        public void NoDrivePathPrintsTheMessageOnly()
        {
            var dir = MakeProject(Info, sourceNewer: true);
            // Without a project path only the exception message is printed, and the project is not
            // touched.
            Assert.Equal("Sequence contains no matching element", Run("Release"));
            Assert.Equal(Info, ReadInfo(dir));
        }
    }
}
