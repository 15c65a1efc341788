/*
 * Hooks AppDomain.AssemblyResolve so assemblies the runtime cannot find are loaded from the
 * application directory. Enabled and Disabled work on one lazily created instance under a static
 * lock. The bInitialized flag keeps the handler from being attached or detached twice. When the
 * event fires, DoAssemblyResolve takes the simple name from the requested full name and loads that
 * .dll from the app path. It returns the assembly only when its full name matches the request
 * exactly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

using Codice.Utils;

namespace Codice.Client.Common
{
    public class AssemblyResolver
    {
        public static void Enabled()
        {
            lock (mLock)
            {
                if (mInstance == null)
                {
                    mInstance = new AssemblyResolver();
                }
                mInstance.DoEnabled();
            }
        }

        public static void Disabled()
        {
            lock (mLock)
            {
                if (mInstance == null)
                    return;

                mInstance.DoDisabled();
            }
        }

        private AssemblyResolver()
        {
            bInitialized = false;
            // The delegate is kept in a field so the same one is added and later removed.
            mResolver = new ResolveEventHandler(DoAssemblyResolve);
        }

        private void DoEnabled()
        {
            if (bInitialized)
                return;

            AppDomain.CurrentDomain.AssemblyResolve += mResolver;
            bInitialized = true;
        }

        private void DoDisabled()
        {
            if (!bInitialized)
                return;

            AppDomain.CurrentDomain.AssemblyResolve -= mResolver;
            bInitialized = false;
        }

        Assembly DoAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Trace.Write("AssemblyResolve: " + args.Name);

            string[] cParts = args.Name.Split(",".ToCharArray());
            Assembly assembly = null;

            try
            {
                string assemblyPath = ApplicationLocation.GetAppPath();
                string cAssemblyPath = Path.Combine(
                    assemblyPath, cParts[0] + ".dll");

                if (!File.Exists(cAssemblyPath))
                    return null;

                assembly = Assembly.LoadFrom(cAssemblyPath);

                // On a mismatch, null is returned even though LoadFrom has already loaded the
                // file.
                if (!HasSameVersionAndPublicToken(args.Name, assembly))
                    return null;

                Trace.Write(" Loaded");
            }
            catch
            {
                // Any exception is only traced, and the method returns whatever assembly holds,
                // which is null if LoadFrom threw.
                Trace.Write(" Failed");
            }

            return assembly;
        }

        bool HasSameVersionAndPublicToken(string assemblyFullName, Assembly assembly)
        {
            // The check is exact string equality of the full display name, so version, culture and
            // public key token must all match.
            return assemblyFullName.Equals(assembly.ToString());
        }

        static object mLock = new object();

        static AssemblyResolver mInstance;

        bool bInitialized;
        ResolveEventHandler mResolver;
    }
}
