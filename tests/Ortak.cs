using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Singleton, the settings and the working folder are shared by the whole program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveTra._00.Tests
{
    internal static class Ortak
    {
        /// <summary>The repository's root folder.</summary>
        public static string Kok()
        {
            var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(d.FullName, "src", "MainWindow.xaml")))
                d = d.Parent;
            return d.FullName;
        }

        /// <summary>
        /// Starts a stand-in of stubs/ and waits until it says it is listening.
        /// </summary>
        public static Process Baslat(string betik, string argumanlar)
        {
            var surec = Process.Start(new ProcessStartInfo("python3",
                "\"" + Path.Combine(Kok(), "stubs", betik) + "\" " + argumanlar)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            surec.StandardOutput.ReadLine();
            return surec;
        }

        public static void Durdur(Process surec)
        {
            if (!surec.HasExited)
                surec.Kill();
            surec.WaitForExit();
        }

        /// <summary>TEMP\sdTemp, emptied.</summary>
        public static string BosSdTemp()
        {
            var yol = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "sdTemp");
            if (Directory.Exists(yol))
                Directory.Delete(yol, true);
            Directory.CreateDirectory(yol);
            return yol;
        }

        public static byte[] Bayt(int uzunluk, int tohum = 1)
        {
            var b = new byte[uzunluk];
            new Random(tohum).NextBytes(b);
            return b;
        }
    }
}

namespace MelveTra._00.Tests
{
    internal static class MonoWcf
    {
        /// <summary>
        /// Mono finds the client contract named in the config ("SdService.ISdService") by scanning
        /// the types of every loaded assembly, and the program's WPF types can't be loaded under
        /// Mono, so the scan throws. This hands Mono's lookup cache the contract before any client
        /// is made; on .NET Framework there is no such cache and nothing happens.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void SozlesmeyiTanit()
        {
            var modelAssembly = typeof(System.ServiceModel.ServiceContractAttribute).Assembly;
            var configUtil = modelAssembly.GetType("System.ServiceModel.Configuration.ConfigUtil");
            var tip = modelAssembly.GetType("System.ServiceModel.Configuration.NamedConfigType");
            var onbellek = configUtil == null ? null : configUtil.GetField("cached_named_config_types",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            if (onbellek == null || tip == null)
                return;
            var kayit = Activator.CreateInstance(tip, true);
            tip.GetProperty("Name").SetValue(kayit, "SdService.ISdService");
            tip.GetProperty("Category").SetValue(kayit, 1);
            tip.GetProperty("Type").SetValue(kayit, typeof(SdService.ISdService));
            ((System.Collections.IList)onbellek.GetValue(null)).Add(kayit);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
