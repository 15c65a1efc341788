/*
 * Value type naming a repository by a numeric id and a module id, where module 0 is the default
 * system module. Equality compares both fields. The string form is the bare id for module 0,
 * "Invalid" for the all-max sentinel, and otherwise id and module joined by an underscore, so
 * RepId(5, 3) gives "5_3".
 */
using System;
using System.Runtime.InteropServices;

namespace Codice.CM.Common
{
    [Serializable()]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RepId : IEquatable<RepId>
    {
        public const char REPID_MODULE_SEPARATOR = '_';

        private const uint DefaultModule = 0; //system module

        public uint Id;
        public uint ModuleId;

        public RepId(uint id) : this(id, DefaultModule) { }

        public RepId(uint id, uint moduleId)
        {
            Id = id;
            ModuleId = moduleId;
        }

        public bool IsModule()
        {
            return ModuleId != DefaultModule;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (!(obj is RepId))
                return false;

            RepId o = (RepId)obj;
            return o.Id == Id && o.ModuleId == ModuleId;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplies Id by 397 and XORs in the module, letting overflow wrap. Id 1 with
                // ModuleId 2 gives 397 ^ 2 = 399.
                return ((int)Id * 397) ^ (int)ModuleId;
            }
        }

        public override string ToString()
        {
            if (ModuleId == DefaultModule)
            {
                return Id.ToString();
            }

            // Checked only after the module test, which works because the sentinel's module is
            // nonzero.
            if (Equals(Invalid))
                return "Invalid";

            return Id + "" + REPID_MODULE_SEPARATOR + "" + ModuleId;
        }

        static RepId CreateInvalid()
        {
            return new RepId
            {
                Id = uint.MaxValue,
                ModuleId = uint.MaxValue
            };
        }

        public static RepId Invalid = CreateInvalid();

        public bool Equals(RepId other)
        {
            return other.Id == Id && other.ModuleId == ModuleId;
        }
    }
}
