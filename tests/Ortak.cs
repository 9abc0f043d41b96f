using System;
using System.IO;
using Xunit;

// Singleton, the settings and the working folder are shared by the whole program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelveTra._00.Tests
{
    internal static class Ortak
    {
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
