/*
 * Defines serializable exception types that pair a message identifier with positional arguments
 * held by the CmException base. Most classes only fix the identifier and pass the standard
 * serialization constructor through. Those that need typed access read mExceptionArgs by index, so
 * each property's index must match the order in which the main constructor hands arguments to
 * base. Classes that keep their values in their own fields instead override GetExceptionArguments
 * to return them in a fixed order, and their deserializing constructor reads mExceptionArgs back
 * in that same order, guarding each index with a length check. CmCheckoutExclusiveException is the
 * only one that writes extra data under a named SerializationInfo entry.
 */
using System;
using System.Collections;

using Codice.Utils;

namespace Codice.CM.Common
{
	/// <summary>
	/// Base for security failures. CmSecurityAclException, and through it the path and repository
	/// permission exceptions, derive from it, so a catch on this type also receives those.
	/// </summary>
	[Serializable]
	public class CmSecurityException : CmException
	{
		public CmSecurityException( string messageId ) :
		base( messageId )
		{
		}

		public CmSecurityException( string messageId, params object[] param ) :
		base( messageId, param )
		{
		}

		public CmSecurityException( System.Runtime.Serialization.SerializationInfo info,
									System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
		}
	}


	/// <summary>
	/// The before-trigger and after-trigger exceptions have the same shape: a message id plus
	/// optional arguments forwarded unchanged to CmException.
	/// </summary>
	[Serializable]
	public class CmBeforeTriggerException : CmException
	{
		public CmBeforeTriggerException( string messageId ) :
		base( messageId )
		{
		}

		public CmBeforeTriggerException( string messageId, params object[] param ) :
		base( messageId, param )
		{
		}

		public CmBeforeTriggerException( System.Runtime.Serialization.SerializationInfo info,
									System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
		}
	}

	[Serializable]
	public class CmAfterTriggerException : CmException
	{
		public CmAfterTriggerException( string messageId ) :
		base( messageId )
		{
		}

		public CmAfterTriggerException( string messageId, params object[] param ) :
		base( messageId, param )
		{
		}

		public CmAfterTriggerException( System.Runtime.Serialization.SerializationInfo info,
									System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
		}
	}

	/// <summary>
	/// Reports one item reached through two paths in a tree. The three properties read indices 0 to
	/// 2, which line up with itemId, path1 and path2 in the order they are passed to base.
	/// </summary>
	[Serializable]
	public class CmItemLoadedTwiceOnTreeException : CmException
	{
		public object ItemId
		{
			get { return mExceptionArgs[0]; }
		}

		public string PathInConflict1
		{
			get { return (string)mExceptionArgs[1]; }
		}

		public string PathInConflict2
		{
			get { return (string)mExceptionArgs[2]; }
		}

		public CmItemLoadedTwiceOnTreeException( object itemId,
												string path1,
												string path2 ) :
		base( "ITEM_LOADED_TWICE_ON_TREE",
			  itemId, path1, path2 )
		{
		}

		//Serialization interface implementation
		public CmItemLoadedTwiceOnTreeException( System.Runtime.Serialization.SerializationInfo info,
												System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
		}
	}

	/// <summary>
	/// Same pattern with four arguments: revId at 0, csetId at 1 and the two paths at 2 and 3.
	/// RevId and ChangesetId unbox to long, matching the long-typed constructor parameters.
	/// </summary>
	[Serializable]
	public class CmRevisionLoadedTwiceOnTreeException : CmException
	{
		public long RevId
		{
			get { return (long) mExceptionArgs[0]; }
		}

		public long ChangesetId
		{
			get { return (long) mExceptionArgs[1]; }
		}

		public string PathInConflict1
		{
			get { return (string)mExceptionArgs[2]; }
		}

		public string PathInConflict2
		{
			get { return (string)mExceptionArgs[3]; }
		}

		public CmRevisionLoadedTwiceOnTreeException( long revId, long csetId,
													string path1,
													string path2 ) :
		base( "REVISION_LOADED_TWICE_ON_TREE",
			  revId, csetId, path1, path2 )
		{
		}

		//Serialization interface implementation
		public CmRevisionLoadedTwiceOnTreeException( System.Runtime.Serialization.SerializationInfo info,
													System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
		}
	}

	/// <summary>
	/// Carries a permission name, a description of the secured object and a repository id. The main
	/// constructor gives base only the message id and keeps these three in fields, so
	/// GetExceptionArguments is where they are exposed as arguments.
	/// </summary>
	[Serializable]
	public class CmSecurityAclException : CmSecurityException
	{
		protected string mSotDescription; // the place we are try to set a message in.
		protected string mPermission;     // ej. Read, Checkout, Delete, etc...
		protected RepId mRepId;			// Used for notifying user to user.

		public CmSecurityAclException(
			string messageId, string permission,
			string sotDescription, RepId repId )
			: base( messageId )
		{
			mPermission = permission;
			mSotDescription = sotDescription;
			mRepId = repId;
		}

		//Serialization interface implementation
		public CmSecurityAclException( System.Runtime.Serialization.SerializationInfo info,
										System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
			// The index order (0 permission, 1 description, 2 repository id) mirrors
			// GetExceptionArguments. Each length check lets a shorter argument array leave the
			// remaining fields unset.
			if (mExceptionArgs.Length >= 1)
				mPermission = (string)mExceptionArgs[0];

			if (mExceptionArgs.Length >= 2)
				mSotDescription = (string)mExceptionArgs[1];

			if (mExceptionArgs.Length >= 3)
				mRepId = (RepId)mExceptionArgs[2];
		}

		public string SOTDescription
		{
			get { return mSotDescription; }
		}

		public string Permissions
		{
			get { return mPermission; }
		}

		//Required for supporting security on UserToUser notification
		public RepId RepId
		{
			get{ return mRepId; }
		}

		/// <summary>
		/// Any change to this order must be matched in the deserializing constructor above.
		/// </summary>
		public override object[] GetExceptionArguments()
		{
			return new object[] { mPermission, mSotDescription, mRepId };
		}
	}

	/// <summary>
	/// Passes the path into the description slot, so SOTDescription returns the path.
	/// CmRepoSecurityException does the same with the repository name.
	/// </summary>
	[Serializable]
	public class CmPathSecurityException : CmSecurityAclException
	{
		public CmPathSecurityException( string perms, string path, RepId repId )
        : base( "SECURITY_NO_PERM_FOR_PATH_OPERATION", perms, path, repId )
		{
        }

		//Serialization interface implementation
		public CmPathSecurityException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context )
		: base( info, context )
		{
		}
	}

	[Serializable]
	public class CmRepoSecurityException : CmSecurityAclException
	{
		public CmRepoSecurityException( string perms, string repositoryName, RepId repId )
        : base( "SECURITY_NO_PERM_FOR_REPO_OPERATION", perms, repositoryName, repId )
		{
        }

		//Serialization interface implementation
		public CmRepoSecurityException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context )
		: base( info, context )
		{
		}
	}

	[Serializable]
	public class CmAuthenticationException : CmException
	{
		public CmAuthenticationException( string message, params object[] param ) :
		base( message, param )
		{
		}

		//Serialization interface implementation
		public CmAuthenticationException( System.Runtime.Serialization.SerializationInfo info,
										System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
		}
	}

	/// <summary>
	/// Records the client and server authentication modes that did not match. They are kept in
	/// fields and round-tripped through GetExceptionArguments, as in CmSecurityAclException.
	/// </summary>
	[Serializable]
	public class CmAuthenticationMismatchException : CmAuthenticationException
	{
		private SEIDWorkingMode mClient;
		private SEIDWorkingMode mServer;

		public SEIDWorkingMode ClientWorkingMode { get { return mClient; } }
		public SEIDWorkingMode ServerWorkingMode { get { return mServer; } }

		/// <summary>
		/// This overload leaves both modes at the enum's default value.
		/// </summary>
		public CmAuthenticationMismatchException( string messageId ) :
		base( messageId )
		{
		}

		public CmAuthenticationMismatchException( SEIDWorkingMode clientWorkingMode, SEIDWorkingMode serverWorkingMode ) :
		base( "INCOMPATIBLE_AUTH_MODES" )
		{
			mClient = clientWorkingMode;
			mServer = serverWorkingMode;
		}

		//Serialization interface implementation
		public CmAuthenticationMismatchException( System.Runtime.Serialization.SerializationInfo info,
										System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
			// Index 0 is the client mode and index 1 the server mode, matching the order
			// GetExceptionArguments returns. A missing index keeps the default mode.
			if (mExceptionArgs.Length >= 1)
				mClient = (SEIDWorkingMode)mExceptionArgs[0];

			if (mExceptionArgs.Length >= 2)
				mServer = (SEIDWorkingMode)mExceptionArgs[1];
		}

		public override object[] GetExceptionArguments()
		{
			return new object[] { mClient, mServer };
		}
	}


	/// <summary>
	/// Keeps the source and destination changesets as strings in fields and exposes them as
	/// arguments only through GetExceptionArguments, in that order.
	/// </summary>
	[Serializable]
	public class CmMergeNeededException : CmException
	{
		string mSrcChangeset = null;
		string mDstChangeset = null;

		public CmMergeNeededException( string srcChangeset, string dstChangeset ) :
		base( "MERGE_NEEDED" )
		{
			mSrcChangeset = srcChangeset;
			mDstChangeset = dstChangeset;
		}

		//Serialization interface implementation
		public CmMergeNeededException( System.Runtime.Serialization.SerializationInfo info,
										System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
			// Missing entries fall back to null. For example, an array of length 1 restores only
			// the source changeset.
			mSrcChangeset = (mExceptionArgs.Length >= 1) ? (string)mExceptionArgs[0] : null;
			mDstChangeset = (mExceptionArgs.Length >= 2) ? (string)mExceptionArgs[1] : null;
		}

		public override object[] GetExceptionArguments()
		{
			return new object[] { mSrcChangeset, mDstChangeset };
		}
	}

	/// <summary>
	/// Carries a list of checkouts alongside the message. Unlike the argument-based classes, it
	/// serializes the list itself under the "CoData" entry.
	/// </summary>
	[Serializable]
	public class CmCheckoutExclusiveException : CmException
	{
		System.Collections.IList mCheckouts;

		public CmCheckoutExclusiveException(string msg,
											System.Collections.IList checkouts)
		    : base(msg)
		{
			mCheckouts = checkouts;
        }

		//Serialization interface implementation
		public CmCheckoutExclusiveException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
		    : base(info, context)
		{
			// The key must match the one written in GetObjectData. SerializationInfo.GetValue
			// throws if the entry is absent, and "as" yields null if the stored value is not an
			// IList.
			mCheckouts = info.GetValue("CoData", typeof(System.Collections.IList)) as System.Collections.IList;
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// Adds the list first, then lets the base class add its own entries to the same
			// SerializationInfo.
			info.AddValue("CoData", mCheckouts, typeof(System.Collections.IList));

			base.GetObjectData(info, context);
		}

		//and the method to access the inner value
		public System.Collections.IList GetRevisionCheckouts()
		{
			return mCheckouts;
		}
	}

	/// <summary>
	/// The authentication subclasses here differ only in their fixed message id. Where a
	/// constructor accepts extra arguments, they are forwarded unchanged.
	/// </summary>
	[Serializable]
	public class CmUserUnknownException : CmAuthenticationException
	{
		public CmUserUnknownException(params object[] param) :
		    base("SECURITY_USER_UNKNOWN", param)
		{
		}

		//Serialization interface implementation
		public CmUserUnknownException( System.Runtime.Serialization.SerializationInfo info,
										System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
		}
	}

	[Serializable]
	public class CmInvalidPasswordException : CmAuthenticationException
	{
		public CmInvalidPasswordException( params object[] param ) :
		base( "SECURITY_INVALID_PASSWORD", param )
		{
		}

		//Serialization interface implementation
		public CmInvalidPasswordException( System.Runtime.Serialization.SerializationInfo info,
										System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
		}
	}

	[Serializable]
	public class CmInvalidCredentialsException : CmAuthenticationException
	{
		public CmInvalidCredentialsException() :
        base( "GENERIC_INVALID_CREDENTIALS" )
		{
        }

		//Serialization interface implementation
		public CmInvalidCredentialsException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context )
		: base( info, context )
        {
        }
	}

    /// <summary>
    /// Unlike the token and password exceptions, this one derives from CmException directly, so
    /// catching CmAuthenticationException does not catch it.
    /// </summary>
    [Serializable]
    public class CmOidcStateAuthenticationPendingException : CmException
    {
        public CmOidcStateAuthenticationPendingException(params object[] param) :
            base("OIDC_STATE_AUTHENTICATION_PENDING", param)
        {
        }

        //Serialization interface implementation
        public CmOidcStateAuthenticationPendingException(System.Runtime.Serialization.SerializationInfo info,
                                        System.Runtime.Serialization.StreamingContext context) :
        base(info, context)
        {
        }
    }

    [Serializable]
	public class CmTokenExpiredException : CmAuthenticationException
	{
		public CmTokenExpiredException( params object[] param ) :
		base( "SECURITY_TOKEN_EXPIRED", param )
		{
		}

		//Serialization interface implementation
		public CmTokenExpiredException( System.Runtime.Serialization.SerializationInfo info,
										System.Runtime.Serialization.StreamingContext context ) :
		base( info, context )
		{
		}
	}

	/// <summary>
	/// Wraps the failure that stopped a directory conflict from being applied. The inner exception
	/// goes to base, and the conflict is the sole argument, which Conflict reads back from index 0.
	/// </summary>
	[Serializable]
	public class CmConflictCannotBeResolvedException : CmException
	{
		public CmConflictCannotBeResolvedException(Exception innerException,
												   Merge.DirectoryConflict conflict)
			: base(innerException, "CONFLICT_CANNOT_BE_APPLIED", conflict)
		{
		}

		//Serialization interface implementation
		public CmConflictCannotBeResolvedException(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}

		public Exception Error
		{
			get { return InnerException; }
		}

		public Merge.DirectoryConflict Conflict
		{
			get { return (Merge.DirectoryConflict)mExceptionArgs[0]; }
		}

		/// <summary>
		/// Returns the inner exception's message, or an empty string when there is no inner
		/// exception, rather than the conflict object.
		/// </summary>
		public override object[] GetExceptionArguments() {
            return new object[] {
                (InnerException == null) ? string.Empty : InnerException.Message
            };
        }
	}

	/// <summary>
	/// The certificate sits at index 0 and the authentication message at index 1, in the order the
	/// constructor passes them to base.
	/// </summary>
	[Serializable]
	public class CmServerCertificateException : CmException
	{
		public PlasticCertInfo Certificate
		{
			get { return (PlasticCertInfo)mExceptionArgs[0]; }
		}

		public string AuthExceptionMessage
		{
			get { return (string)mExceptionArgs[1]; }
		}

		public CmServerCertificateException(PlasticCertInfo cert, string msg) :
		base("INVALID_SERVER_CERTIFICATE_ERROR", cert, msg)
		{
		}

		public CmServerCertificateException(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}

	/// <summary>
	/// The organization name is the only argument, and the Organization property reads it back from
	/// index 0.
	/// </summary>
	[Serializable]
	public class CmOrganizationMigratedException : CmException
	{
		public string Organization
		{
			get { return (string)mExceptionArgs[0]; }
		}

		public CmOrganizationMigratedException(string organization) :
		base("ORGANIZATION_MIGRATED_ERROR", organization)
		{
		}

		public CmOrganizationMigratedException(
				System.Runtime.Serialization.SerializationInfo info,
				System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
	}
}
