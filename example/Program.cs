using System;
using System.IO;
using System.Reflection;

namespace PromtInteropLoader
{
    /// <summary>
    /// Example application: loads the assemblies named on the command line through InteropLoader.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            // Hooked before any interop type is touched.
            AppDomain.CurrentDomain.AssemblyResolve += InteropLoader.AssemblyResolveCallBack;
            Console.WriteLine("Interop directories: [" + string.Join(", ", InteropLoader.InteropDirectories) + "]");
            foreach (string name in args)
            {
                try
                {
                    Console.WriteLine(name + ": " + Assembly.Load(name).Location);
                }
                catch (FileNotFoundException)
                {
                    Console.WriteLine(name + ": not found");
                }
            }
        }
    }
}
