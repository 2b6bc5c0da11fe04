/*
 * Tests InteropLoader against temporary folders holding saved Foo.dll assemblies. The static
 * constructor points the registry at a new folder and stores one folder under the Interops value
 * before InteropLoader is used. The tests expect that folder to be the only interop directory.
 * Each test either hooks the resolve event or calls the callback directly, and undoes any change
 * to shared state afterward.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Win32;
using Xunit;

namespace PromtInteropLoader
{
    public class InteropLoaderTests
    {
        const string FOO = "Foo, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null";
        static readonly string Registered = MakeFolder("Foo");

        /// <summary>
        /// Makes a temp folder, with a Foo.dll holding the assembly <paramref name="assemblyName"/> when that is given.
        /// </summary>
        static string MakeFolder(string assemblyName)
        {
            // The trailing separator lets callers append "Foo.dll" directly, as the tests do.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            if (assemblyName != null)
            {
                AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(assemblyName), AssemblyBuilderAccess.Save, dir);
                // The file is always named Foo.dll, so the LaterFoo assembly still sits in a
                // Foo.dll.
                builder.DefineDynamicModule(assemblyName, "Foo.dll");
                builder.Save("Foo.dll");
            }
            return dir;
        }

        static InteropLoaderTests()
        {
            // Before InteropLoader is first touched, HKLM is a fresh folder holding the registered one.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", MakeFolder(null));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Project MT\PRMT9\Folders").SetValue("Interops", Registered);
        }

        [Fact]
        public void ResolvesFromRegisteredFolder()
        {
            Assert.Equal(new[] { Registered }, InteropLoader.InteropDirectories);
            // Unhooked in finally so the handler does not stay attached for other tests.
            AppDomain.CurrentDomain.AssemblyResolve += InteropLoader.AssemblyResolveCallBack;
            try
            {
                Assert.Equal(Registered + "Foo.dll", Assembly.Load(FOO).Location);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= InteropLoader.AssemblyResolveCallBack;
            }
        }

        [Fact]
        public void UnknownNameResolvesToNull()
        {
            // A name that no folder can supply should give null rather than throw.
            Assert.Null(InteropLoader.AssemblyResolveCallBack(null, new ResolveEventArgs("Missing, Version=0.0.0.0")));
        }

        [Fact]
        public void FirstFolderThatLoadsWins()
        {
            // Its Foo.dll is plain text, so loading it fails and the search must move on to the
            // registered folder.
            string broken = MakeFolder(null);
            File.WriteAllText(broken + "Foo.dll", "not an assembly");
            InteropLoader.InteropDirectories.Insert(0, broken);
            // Mono hands back a loaded assembly of the same name, so the later copy is named apart.
            InteropLoader.InteropDirectories.Add(MakeFolder("LaterFoo"));
            try
            {
                Assert.Equal(Registered + "Foo.dll", InteropLoader.AssemblyResolveCallBack(null, new ResolveEventArgs(FOO)).Location);
            }
            finally
            {
                // The list is now broken, registered, later. Removing index 2 before 0 keeps the
                // indexes valid.
                InteropLoader.InteropDirectories.RemoveAt(2);
                InteropLoader.InteropDirectories.RemoveAt(0);
            }
        }
    }
}
