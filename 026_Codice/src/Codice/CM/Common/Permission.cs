/*
 * Keeps four Permissions bit sets for one ACL entry: granted, denied, override-granted and
 * override-denied. The effective rights from Get are granted minus denied. The override sets never
 * enter Get or Check; RemoveOverriden uses another entry's overrides to strip bits from this one's
 * granted and denied sets. Grant and Deny change granted and denied together, while the Add and
 * Remove methods and the setters each change one set alone.
 */
using System;

namespace Codice.CM.Common
{
    [Serializable]
    public class Permission : ICloneable
    {
        /// <summary>
        /// Adding to granted and clearing from denied means a bit denied earlier becomes effective
        /// again.
        /// </summary>
        public void Grant( Permissions permissions )
        {
            AddGranted( permissions );
            RemoveDenied( permissions );
        }

        /// <summary>
        /// Mirror of Grant, so for each bit the later of Grant and Deny wins.
        /// </summary>
        public void Deny( Permissions permissions )
        {
            AddDenied( permissions );
            RemoveGranted( permissions );
        }

        /// <summary>
        /// Only the override-granted set changes; granted and denied keep their bits.
        /// </summary>
        public void OverrideGrant( Permissions permissions )
        {
            AddOverrideGranted( permissions );
        }

        public void OverrideDeny( Permissions permissions )
        {
            AddOverrideDenied( permissions );
        }

        public void AddGranted( Permissions permissions )
        {
            mGranted |= permissions;
        }

        /// <summary>
        /// Intersects instead of unioning, so only bits granted both here and in the argument stay
        /// granted.
        /// </summary>
        public void CombineGranted( Permissions permissions )
        {
            mGranted &= permissions;
        }

        public void AddDenied( Permissions permissions )
        {
            mDenied |= permissions;
        }

        public void AddOverrideGranted( Permissions permissions )
        {
            mOverrideGranted |= permissions;
        }

        public void AddOverrideDenied( Permissions permissions )
        {
            mOverrideDenied |= permissions;
        }

        public void RemoveGranted( Permissions permissions )
        {
            mGranted &= ~( permissions );
        }

        public void RemoveDenied( Permissions permissions )
        {
            mDenied &= ~( permissions );
        }

        public void RemoveOverrideGranted( Permissions permissions )
        {
            mOverrideGranted &= ~( permissions );
        }

        public void RemoveOverrideDenied( Permissions permissions )
        {
            mOverrideDenied &= ~( permissions );
        }

        /// <summary>
        /// Denied wins over granted: granted A|B with denied B yields A.
        /// </summary>
        public Permissions Get()
        {
            return ( mGranted & ~( mDenied ) );
        }

        /// <summary>
        /// True only when every requested bit is effective; an empty request is always true.
        /// </summary>
        public bool Check( Permissions permissions )
        {
            return ( ( Get() & permissions ) == permissions );
        }

        /// <summary>
        /// deniedPermissions gets the requested bits missing from Get, not just those in the denied
        /// set: asking A|B with only A effective gives B and returns false.
        /// </summary>
        public bool Check( Permissions permissions, out Permissions deniedPermissions )
        {
            deniedPermissions = ( permissions & ~( Get() & permissions ) );

            return Check( permissions );
        }

        public Permissions Granted
        {
            get { return mGranted; }

            set { mGranted = value; }
        }

        public Permissions Denied
        {
            get { return mDenied; }

            set { mDenied = value; }
        }

        public Permissions OverrideGranted
        {
            get { return mOverrideGranted; }

            set { mOverrideGranted = value; }
        }

        public Permissions OverrideDenied
        {
            get { return mOverrideDenied; }

            set { mOverrideDenied = value; }
        }

        /// <summary>
        /// Tests the raw granted set and ignores denied, unlike Check.
        /// </summary>
        public bool AreGranted( Permissions permissions )
        {
            return (( mGranted & permissions ) == permissions );
        }

        public bool AreDenied( Permissions permissions )
        {
            return ( ( mDenied & permissions ) == permissions );
        }

        public bool AreOverrideGranted( Permissions permissions )
        {
            return ( ( mOverrideGranted & permissions ) == permissions );
        }

        public bool AreOverrideDenied( Permissions permissions )
        {
            return ( ( mOverrideDenied & permissions ) == permissions );
        }

        /// <summary>
        /// A null argument leaves this object unchanged; otherwise each of the four sets becomes
        /// the union of both objects' sets.
        /// </summary>
        public void Merge( Permission perm )
        {
            if ( perm == null )
                return;

            AddGranted( perm.Granted );
            AddDenied( perm.Denied );
            AddOverrideGranted( perm.OverrideGranted );
            AddOverrideDenied( perm.OverrideDenied );
        }

        /// <summary>
        /// Stricter than Merge: a bit stays granted only if both grant it, a bit is denied if
        /// either denies it, and the override sets are left as they are.
        /// </summary>
        public void CombineMerge( Permission perm )
        {
            if ( perm == null )
                return;

            CombineGranted( perm.Granted );
            AddDenied( perm.Denied );
        }

        public object Clone()
        {
            Permission theClone = new Permission();

            theClone.mGranted = mGranted;
            theClone.mDenied = mDenied;
            theClone.mOverrideGranted = mOverrideGranted;
            theClone.mOverrideDenied = mOverrideDenied;

            return theClone;
        }

        /// <summary>
        /// perm must not be null, since it is read without a null check as Merge has.
        /// </summary>
        public void RemoveOverriden( Permission perm )
        {
            RemoveGranted( perm.OverrideGranted );
            RemoveDenied( perm.OverrideDenied );
        }

        /// <summary>
        /// All four sets start at NO_PERMISSIONS, and Clone copies them as a group.
        /// </summary>
        Permissions mGranted = Permissions.NO_PERMISSIONS;
        Permissions mDenied = Permissions.NO_PERMISSIONS;
        Permissions mOverrideGranted = Permissions.NO_PERMISSIONS;
        Permissions mOverrideDenied = Permissions.NO_PERMISSIONS;
    }
}
