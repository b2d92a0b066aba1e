// Stand-in for the maker's shared library: temporary folders and assemblies loaded from given folders.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Utilities.Dispose;

namespace Core.Shared.Utilities.FileAndDisk
{
    public static class TemporaryDir
    {
        /// <summary>
        /// Creates the folder, which is deleted with all it holds when the stack unwinds; false when
        /// it cannot be created.
        /// </summary>
        public static bool Create(IDisposeStack disposeStack, string folder)
        {
            if (!IOUtils.CreateDirectory(folder, false))
                return false;

            disposeStack.Push(new DisposableAction(() => IOUtils.DeleteDirectoryRecursive(folder, false)));
            return true;
        }
    }

    /// <summary>
    /// Until the stack unwinds, assemblies the runtime cannot find are looked for in the folders.
    /// </summary>
    public sealed class AssemblyResolver : IDisposable
    {
        private readonly string[] folders;

        public AssemblyResolver(IDisposeStack disposeStack, string[] folders)
        {
            this.folders = folders;
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
            disposeStack.Push(this);
        }

        public void Dispose() => AppDomain.CurrentDomain.AssemblyResolve -= Resolve;

        private Assembly Resolve(object sender, ResolveEventArgs args)
        {
            var path = folders.Select(folder => Path.Combine(folder, new AssemblyName(args.Name).Name + ".dll")).FirstOrDefault(File.Exists);
            return path == null ? null : Assembly.LoadFrom(path);
        }
    }
}
