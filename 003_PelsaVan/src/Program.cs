/*
 * Bumps the file version in a project's Properties/AssemblyInfo.cs and stamps its configuration
 * attribute with the build kind and the newest source time. Main takes the first argument
 * containing ":\" as the project directory and treats any argument containing "Release" as a
 * release build. Edit compares the AssemblyInfo write time with NewestFile's result and then
 * rewrites both attributes. Any exception is printed rather than rethrown.
 */
using System;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;

namespace PelsaVan
{
    static class VersionEditor
    {
        static void Main(string[] args)
        {
            try
            {
                Edit(
                    args.First(value => value.Contains(":\\")),
                    args.Any(arg => arg.Contains("Release")));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        static void Edit(string dirPath, bool release)
        {
            FileInfo projectFile = new FileInfo(dirPath + @"/Properties/AssemblyInfo.cs");
            if (!projectFile.Exists)
            {
                return;
            }
            var newest = new DirectoryInfo(dirPath).NewestFile();
            // AssemblyInfo.cs is among the scanned files, so right after it is written it is the
            // newest file and this stays false until another source changes.
            bool changed = projectFile.LastWriteTime < newest.LastWriteTime;
            if (!release && !changed)
            {
                Console.WriteLine("LAST UPDATE TIME " + newest.LastWriteTime);
                return;
            }
            string src;
            using (var stream = new StreamReader(projectFile.FullName, Encoding.UTF8))
                src = stream.ReadToEnd();

            string config_status = "";
            var configRegex = new Regex("\\[assembly: AssemblyConfiguration\\(\"([^\"]*)\"\\)\\]");
            src = configRegex.Replace(src, m =>
            {
                config_status = m.Groups[1].Value;
                if (release)
                {
                    // Returning the match as is leaves changed false, so a repeat release with no
                    // edits stops at the check below.
                    if (!changed && config_status.StartsWith("RELEASE "))
                        return m.Value;
                    config_status = "RELEASE " + newest.LastWriteTime;
                }
                else
                {
                    config_status = "DEBUG " + newest.LastWriteTime;
                }
                changed = true;
                return "[assembly: AssemblyConfiguration(\"" + config_status + "\")]";
            });
            if (!changed)
            {
                Console.WriteLine("LAST " + config_status);
                return;
            }

            string version = "";
            var versionRegex = new Regex(@"\[assembly: AssemblyFileVersion\(""([0-9]+\.[0-9]+\.)([0-9]+)\.([0-9]+)""\)\]");
            src = versionRegex.Replace(src, m =>
            {
                int patch = int.Parse(m.Groups[3].Value);
                int feature = int.Parse(m.Groups[2].Value);

                patch++;

                if (release)
                    feature++;

                version = m.Groups[1].Value + feature + "." + patch;
                return "[assembly: AssemblyFileVersion(\"" + version + "\")]";
            });
            Console.WriteLine("VERSION UPDATE v" + version);

            // The false argument truncates the file instead of appending.
            using (var stream = new StreamWriter(projectFile.FullName, false, Encoding.UTF8))
                stream.Write(src);
        }
        /// <summary>
        /// Only .csproj files in the top folder count, but .cs files are searched in every
        /// subfolder.
        /// </summary>
        static FileInfo NewestFile(this DirectoryInfo dir)
        {
            var files = dir.GetFiles("*.csproj");
            return files.Concat(dir.GetFiles("*.cs", SearchOption.AllDirectories))
                .OrderBy(f => f.LastWriteTime)
                .Last();
        }
    }
}
