/*
 * Gathers assemblies for a CompilerOptions reference scope and writes an assembly banner to a
 * TextWriter. GetAssemblies builds its list flag by flag from non-dynamic loaded assemblies,
 * falling back to all of them when no flag contributed. WriteInformation reads the standard
 * assembly attributes through the Attribute helper and joins the chosen items with one separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// アセンブリの列挙と、アセンブリ情報の書き込みを提供します。
    /// </summary>
    public static class ModuleInfoExtensions
    {
        /// <summary>設定の参照範囲に含まれるアセンブリを返します。</summary>
        /// <param name="options">参照するアセンブリの範囲。範囲の指定がなければ読み込み済みのすべてのアセンブリ。</param>
        public static IEnumerable<Assembly> GetAssemblies(CompilerOptions options)
        {
            // Dynamic assemblies, such as the one ModuleInfo creates, are never returned.
            var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(asm => !asm.IsDynamic).ToArray();
            var result = new List<Assembly>();
            if ((options & CompilerOptions.ReferenceThisLibrary) != 0) result.Add(typeof(ModuleInfo).Assembly);
            if ((options & CompilerOptions.ReferenceEntryAssemblies) != 0)
            {
                var entry = Assembly.GetEntryAssembly();
                if (entry != null)
                {
                    result.Add(entry);
                    // Referenced names are matched only against assemblies already loaded;
                    // references that are not loaded are dropped rather than loaded.
                    result.AddRange(entry.GetReferencedAssemblies().Select(name => loaded.FirstOrDefault(asm => AssemblyName.ReferenceMatchesDefinition(name, asm.GetName()))).Where(asm => asm != null));
                }
            }
            if ((options & CompilerOptions.ReferenceGlobalAssemblies) != 0) result.AddRange(loaded.Where(asm => asm.GlobalAssemblyCache));
            // Components are non-GAC assemblies other than the entry assembly.
            if ((options & CompilerOptions.TreatExternalsAsComponents) != 0) result.AddRange(loaded.Where(asm => !asm.GlobalAssemblyCache && asm != Assembly.GetEntryAssembly()));
            // This is also the fallback: options without scope flags, or ReferenceEntryAssemblies
            // with no entry assembly, yield every loaded assembly.
            if ((options & CompilerOptions.ReferenceLoadedAssemblies) != 0 || result.Count == 0) result.AddRange(loaded);
            // Distinct drops assemblies added by more than one flag.
            return result.Distinct();
        }

        private static T Attribute<T>(Assembly assembly) where T : Attribute
        {
            return (T)System.Attribute.GetCustomAttribute(assembly, typeof(T));
        }

        /// <summary>アセンブリの製品名、バージョンなどの情報を書き込みます。</summary>
        /// <param name="writer">書き込み先。</param>
        /// <param name="assembly">アセンブリ。null ならエントリ アセンブリ (なければこのライブラリ)。</param>
        /// <param name="options">書き込む項目。</param>
        public static void WriteInformation(this TextWriter writer, Assembly assembly = null, AssemblyInfoFormats options = AssemblyInfoFormats.Default)
        {
            Checker.ArgumentNotNull(writer);
            assembly = assembly ?? Assembly.GetEntryAssembly() ?? typeof(ModuleInfo).Assembly;
            var name = assembly.GetName();
            // With LineInformations each item gets its own line; otherwise items are separated by
            // spaces.
            var separator = (options & AssemblyInfoFormats.LineInformations) != 0 ? writer.NewLine : " ";
            var product = Attribute<AssemblyProductAttribute>(assembly);
            // A missing version prints as 0.0.
            var version = name.Version ?? new Version();
            var items = new List<string>
            {
                (product != null && !string.IsNullOrEmpty(product.Product) ? product.Product : name.Name) + " Version " +
                ((options & AssemblyInfoFormats.VersionFull) != 0 ? version.ToString() : version.ToString(2)),
            };
            if ((options & AssemblyInfoFormats.CopyRight) != 0)
            {
                var copyright = Attribute<AssemblyCopyrightAttribute>(assembly);
                if (copyright != null && !string.IsNullOrEmpty(copyright.Copyright)) items.Add(copyright.Copyright);
            }
            if ((options & AssemblyInfoFormats.AllInformation) != 0)
            {
                var company = Attribute<AssemblyCompanyAttribute>(assembly);
                var description = Attribute<AssemblyDescriptionAttribute>(assembly);
                var configuration = Attribute<AssemblyConfigurationAttribute>(assembly);
                if (company != null && !string.IsNullOrEmpty(company.Company)) items.Add(company.Company);
                if (description != null && !string.IsNullOrEmpty(description.Description)) items.Add(description.Description);
                if (configuration != null && !string.IsNullOrEmpty(configuration.Configuration)) items.Add(configuration.Configuration);
                // The full display name always closes the AllInformation items.
                items.Add(name.FullName);
            }
            // An assembly with an empty location adds nothing here.
            if ((options & AssemblyInfoFormats.Link) != 0 && !string.IsNullOrEmpty(assembly.Location)) items.Add(assembly.Location);
            // A single WriteLine writes every item, so the output ends with one newline.
            writer.WriteLine(string.Join(separator, items));
        }
    }
}
