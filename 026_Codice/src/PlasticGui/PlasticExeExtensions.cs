/*
 * Helpers that tell whether code runs as the Plastic or the Gluon flavor, either by testing an
 * enum value or by inspecting a process or assembly name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace PlasticGui
{
    public static class PlasticFlavorExtensions
    {
        public static bool IsPlastic(this PlasticFlavor flavor)
        {
            return 
                (flavor == PlasticFlavor.Plastic);
        }

        public static bool IsGluon(this PlasticFlavor flavor)
        {
            return
                (flavor == PlasticFlavor.Gluon);
        }
    }

    public static class GetPlasticFlavor
    {
        /// <summary>
        /// A name containing the lowercase text "gluon" counts as Gluon, and any other name counts
        /// as Plastic. Contains is case-sensitive, so "Gluon" with a capital letter falls to
        /// Plastic. FromAssembly applies the same rule.
        /// </summary>
        public static PlasticFlavor FromProcess(Process process)
        {
            if (process.ProcessName.Contains(PlasticFlavor.Gluon.ToString().ToLower()))
            {
                return PlasticFlavor.Gluon;
            }
            else
            {
                return PlasticFlavor.Plastic;
            }
        }

        public static PlasticFlavor FromAssembly(Assembly assembly)
        {
            if (assembly.GetName().Name.Contains(PlasticFlavor.Gluon.ToString().ToLower()))
            {
                return PlasticFlavor.Gluon;
            }
            else
            {
                return PlasticFlavor.Plastic;
            }
        }
    }
}
