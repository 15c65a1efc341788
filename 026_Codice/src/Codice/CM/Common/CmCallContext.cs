using Codice.CM.Common.Serialization;
using Codice.Utils;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Codice.CM.Common
{
    /// <summary>
    /// Per-thread call context holding credentials, organization, transaction, security context and
    /// import author; it is serialized as a single byte array under the key "data".
    /// </summary>
    [Serializable]
	public class CmCallContext : ISerializable
	{
		#region Information provided in the construction phase

		const string SERIALIZATION_INFO_NAME_VALUE = "data";

		#endregion

		#region Static methods

		public static CmCallContext Create()
		{
			return new CmCallContext() {
				mVersion = GetCommonTypesVersion()
			};
		}

		public static string GetCommonTypesVersion()
		{
			Version v = typeof(CmCallContext).Assembly.GetName().Version;
			return v.ToString();
		}

		#endregion

		#region ISerializable Members

		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			MemoryStream ms = null;
			PlasticBinaryWriter bw = null;

			try
			{
				ms = new MemoryStream();

				bw = new PlasticBinaryWriter(ms);

				// The write order here must match the read order in the deserialization
				// constructor exactly, since the fields are read back by position with no tags.
				bw.WriteString(mVersion ?? string.Empty);

				Credentials serializeCredentials = mUserCredentials;
				// In import context the author is packed into the user's SEID data, because no
				// separate field for the author exists on the wire.
				if (
					(mSecurityCtx == SecurityContext.ctxImport) &&
					(mImportAuthor != null))
				{
					serializeCredentials =
					   new Credentials(
						   EncodeImportAuthor.Encode(
						   mUserCredentials.User,
						   mImportAuthor),
						   mUserCredentials.Mode);
				}

				SerializedSecurityObjectManager.SerializeCredentials(serializeCredentials, bw);
				bw.WriteString(mMachineName ?? string.Empty);
				bw.WriteInt16((short)mSecurityCtx);
				SerializedObjectManager.SerializeGUID(mCurrentTransaction, bw);
				bw.WriteString(mOrganization ?? string.Empty);
				// This field is written last, so a reader built without it stops after the
				// organization, and a newer reader checks whether bytes remain before reading it.
				bw.WriteInt16(mFullVersion);

				byte[] arrBytes = ms.ToArray();
				info.AddValue(SERIALIZATION_INFO_NAME_VALUE, arrBytes);
			}
			finally
			{
				if (bw != null)
					bw.Close();

				if (ms != null)
					ms.Close();
			}
		}

		CmCallContext(SerializationInfo info, StreamingContext context)
		{
			try
			{
				// A missing payload leaves every field at its default, so a null array yields an
				// empty context.
				byte[] arrBytes = (byte[])info.GetValue(SERIALIZATION_INFO_NAME_VALUE, typeof(byte[]));
				if (arrBytes == null)
					return;

				MemoryStream ms = null;
				PlasticBinaryReader br = null;

				try
				{
					ms = new MemoryStream(arrBytes);

					br = new PlasticBinaryReader(ms);

					mVersion = br.ReadString();

					mUserCredentials = SerializedSecurityObjectManager.DeserializeCredentials(br);

					mMachineName = br.ReadString();

					mSecurityCtx = (SecurityContext)br.ReadInt16();

					mCurrentTransaction = SerializedObjectManager.DeserializeGUID(br);

					mOrganization = br.ReadString();

					// The organization is trimmed on read, so surrounding whitespace never reaches
					// the server.
					if (!string.IsNullOrEmpty(mOrganization))
						mOrganization = mOrganization.Trim();

					// WARNING: "HACK"... in version 2.4, FullVersion replaced the Organization field in CmCallContext,
					// but because the automatic serializer, solving code dependencies, CmCallContext is not an "only 
					// entry point" to the server... so the server continues getting this "bad" object and the version comparison
					// does not work. As soon as this construction is serialized using the 2.4 version, it stores
					// this integer after the "organization" so let's ask for it.
					if (ms.Position < arrBytes.Length - 1)
					{
						mFullVersion = br.ReadInt16();
					}

					// avoid other possible 'hacks'
					if (mSecurityCtx == SecurityContext.ctxImport)
					{
						SEID user;
						if (EncodeImportAuthor.Decode(
							mUserCredentials.User,
							out user,
							out mImportAuthor))
						{
							mUserCredentials.User = user;
						}
					}
				}
				finally
				{
					if (br != null)
						br.Close();

					if (ms != null)
						ms.Close();
				}
			}
			catch
			{
				// On any read failure the exception is swallowed; a version equal to this
				// assembly's own version is blanked, so the partially read context doesn't look
				// current.
				if (mVersion != string.Empty && mVersion != null)
				{
					if (mVersion.Equals(GetCommonTypesVersion()))
					{
						mVersion = string.Empty;
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Joins a user's data and an author with a fixed separator. For example, data "u" and
		/// author "a" become "u||-SEPARATOR-||a".
		/// </summary>
		static class EncodeImportAuthor
		{
			const string SEPARATOR = "||-SEPARATOR-||";

			internal static SEID Encode(SEID seid, string author)
			{
				string newData = seid.Data + SEPARATOR + author;
				return new SEID(newData, seid.IsGroup, seid.Password);
			}

			internal static bool Decode(SEID seid, out SEID result, out string author)
			{
				// When the separator is absent, Decode returns false, and both outputs are null.
				if (seid.Data.IndexOf(SEPARATOR) < 0)
				{
					result = null;
					author = null;
					return false;
				}

				string[] datas = seid.Data.Split(
					new string[]{ SEPARATOR }, StringSplitOptions.None);

				result = new SEID(datas[0], seid.IsGroup, seid.Password);
				// Only the first two pieces are used, so a separator that appears again inside the
				// author cuts the author short.
				author = datas[1];
				return true;
			}
		}

		#region Nested classes

		/// <summary>
		/// Static accessors on the current thread's context. Several of them dereference the
		/// context without checking it first, so they throw when no context has been set.
		/// </summary>
		public static class Current
		{
			#region Static methods

			public static bool IsInitialized()
			{
				return (CurrentThreadCC.Get() != null);
			}

			public static bool IsInitializedWithOrganization()
			{
				return CurrentThreadCC.Get() != null &&
					   !string.IsNullOrEmpty(CurrentThreadCC.Get().mOrganization);
			}

			public static short GetFullVersion()
			{
				return CmCallContext.Current.Get().mFullVersion;
			}

			public static bool IsInitializedWithUser()
			{
				if (CurrentThreadCC.Get() == null ||
					CurrentThreadCC.Get().mUserCredentials == null ||
					CurrentThreadCC.Get().mUserCredentials.User == null)
					return false;
				return true;
			}

			/// <summary>
			/// Obtiene la transacción activa en el CallContext
			/// </summary>
			public static System.Guid GetCurrentTransaction()
			{
				if (CmCallContext.Current.Get() == null)
					return Constants.IMPLICIT_TRANSACTION;
				return CmCallContext.Current.Get().mCurrentTransaction;
			}

			/// <summary>
			/// Obtiene las credenciales del usuario actual
			/// </summary>
			public static Credentials GetCredentials()
			{
				if (CmCallContext.Current.Get() == null)
					return null;
				return CmCallContext.Current.Get().mUserCredentials;
			}

			/// <summary>
			/// Obtiene el SEID del usuario actual
			/// </summary>
			public static SEID GetUser()
			{
				if (CmCallContext.Current.Get() == null)
					return null;

				if (CmCallContext.Current.Get().mUserCredentials == null)
				{
					return null;
				}

				return CmCallContext.Current.Get().mUserCredentials.User;
			}

			/// <summary>
			/// Devuelve el seid del autor:
			/// En el caso de obtener un usuario compuesto, se obtiene una instancia de cmSAutor con el nombre del usuario
			/// </summary>
			/// <returns></returns>
			public static SEID GetAuthor()
			{
				// Outside import context the author is the user. In import context the author is
				// cached as a non-group SEID, and the user is used when no author has been given.
				if (CmCallContext.Current.Get() == null)
					return null;
				if (!IsImportCtx())
					return GetUser();
				if (CmCallContext.Current.Get().mImportAuthorSeid != null)
					return CmCallContext.Current.Get().mImportAuthorSeid;
				// to be backwards compatible, if there is no Author, then set it to the user id
				if (CmCallContext.Current.Get().mImportAuthor == null)
					return GetUser();

				CmCallContext.Current.Get().mImportAuthorSeid = new SEID(CmCallContext.Current.Get().mImportAuthor, false);
				return CmCallContext.Current.Get().mImportAuthorSeid;
			}

			/// <summary>
			/// Establece el autor String
			/// </summary>
			public static void SetAuthor(string author)
			{
				if (CmCallContext.Current.Get() == null)
					return;
				CmCallContext.Current.Get().mImportAuthorSeid = null;
				CmCallContext.Current.Get().mImportAuthor = author;
			}

			/// <summary>
			/// removes the author
			/// </summary>
			public static void CleanAuthor()
			{
				if (CmCallContext.Current.Get() == null)
					return;
				CmCallContext.Current.Get().mImportAuthorSeid = null;
				CmCallContext.Current.Get().mImportAuthor = null;
			}

			/// <summary>
			/// Obtiene el nombre local de la máquina
			/// </summary>
			public static string GetMachineName()
			{
				return CmCallContext.Current.Get().mMachineName;
			}

			/// <summary>
			/// Saca de la ctxImport a la ctx de ejecución en el código
			/// </summary>
			public static void SetNormalCtx()
			{
				CmCallContext.Current.Get().mSecurityCtx = SecurityContext.ctxNormal;
			}

			/// <summary>
			/// Obtiene el identificador de la organización seleccionado
			/// </summary>
			public static string GetOrganization()
			{
				if (CmCallContext.Current.Get() == null)
					return null;
				return CmCallContext.Current.Get().mOrganization;
			}

			public static string GetVersion()
			{
				return CmCallContext.Current.Get().mVersion;
			}

			public static void SetFullVersion(short fullVersion)
			{
				CmCallContext.Current.Get().mFullVersion = fullVersion;
			}

			/// <summary>
			/// Obtiene el CallContext actual
			/// </summary>
			public static CmCallContext Get()
			{
				return CurrentThreadCC.Get();
			}

			/// <summary>
			/// Indica si el CallContext es el de setting/getting permissions
			/// </summary>
			public static bool IsGetInfoSetPermCtx()
			{
				if (!IsInitialized())
					return false;
				return (CmCallContext.Current.Get().mSecurityCtx == SecurityContext.ctxGetInfoSetPermission);
			}

			/// <summary>
			/// Indica si el CallContext es el de importacion
			/// </summary>
			public static bool IsImportCtx()
			{
				if(!IsInitialized())
					return false;
				return (CmCallContext.Current.Get().mSecurityCtx == SecurityContext.ctxImport);
			}

			/// <summary>
			/// Establece que el CallContext se encuentra en el contexto de importacion
			/// </summary>
			public static void SetImportCtx()
			{
				CmCallContext.Current.Get().mSecurityCtx = SecurityContext.ctxImport;
			}

			/// <summary>
			/// Establece que el CallContext se encuentra en el contexto de set/get permissions
			/// </summary>
			public static void SetGetInfoSetPermissionCtx()
			{
				CmCallContext.Current.Get().mSecurityCtx = SecurityContext.ctxGetInfoSetPermission;
			}

			public static void SetNewCallContext(string organization, Credentials credentials)
			{
				Codice.CM.Common.CmCallContext.Current.Set(new Codice.CM.Common.CmCallContext()
				{
					mSecurityCtx = Codice.CM.Common.CmCallContext.SecurityContext.ctxNormal,
					mOrganization = organization
				});

				SetCredentials(credentials);
			}

			/// <summary>
			/// Actualiza el CallContext. Si ya existe, se consigue y se actualizan las credenciales, si no se crea uno nuevo
			/// </summary>
			public static void SetCredentials(Credentials auth)
			{
				CmCallContext callContext = CurrentThreadCC.Get();

				bool updateCotext = false;

				if (callContext == null)
				{
					//si no existe el CallContext, se crea uno nuevo
					callContext = new CmCallContext();
					callContext.mVersion = GetCommonTypesVersion();
					updateCotext = true;
				}

				// Determino si es necesario actualizar las credenciales
				if (NeedsToUpdateCredentials(callContext.mUserCredentials, auth))
				{
					callContext.mUserCredentials = auth;
					updateCotext = true;
				}

				//se establece el CCThread
				if (updateCotext)
					Set(callContext);

				return;
			}

			/// <summary>
			/// Sets CmCallContext to current CmCallContext.
			/// </summary>
			public static void Set(CmCallContext context)
			{
				CurrentThreadCC.Set(context);
			}

			/// <summary>
			/// Limpia la transacción activa en el CallContext (Pone la transacción implícita)
			/// </summary>
			public static void CleanCurrentTransaction()
			{
				CmCallContext.Current.Get().mCurrentTransaction = Constants.IMPLICIT_TRANSACTION;
			}

			/// <summary>
			/// Hace un "set" a las credenciales del usuario del contexto (aunque se trate de credenciales menos prioritarias)
			/// </summary>
			public static void ForceSetCredentials(Credentials auth)
			{
				// Unlike SetCredentials, this overwrites existing credentials even with null.
				if (CmCallContext.Current.Get() == null)
				{
					SetCredentials(auth);
					return;
				}
				CmCallContext.Current.Get().mUserCredentials = auth;
			}

			/// <summary>
			/// The import author and its cached SEID are not copied, so a clone loses the import
			/// author.
			/// </summary>
			private static CmCallContext Clone(CmCallContext ctx)
			{
				return new CmCallContext()
				{
					mSecurityCtx = ctx.mSecurityCtx,
					mUserCredentials = ctx.mUserCredentials,
					mMachineName = ctx.mMachineName,
					mCurrentTransaction = ctx.mCurrentTransaction,
					mVersion = ctx.mVersion,
					mFullVersion = ctx.mFullVersion,
					mOrganization = ctx.mOrganization
				};
			}

			public static void CloneAndSetCallContext(string organization)
			{
				CmCallContext ctx = Clone(CurrentThreadCC.Get());
				ctx.mOrganization = organization;
				CmCallContext.Current.Set(ctx);
			}

			/// <summary>
			/// Determina las credenciales del callContext deben modificarse o no.
			/// </summary>
			/// <returns>True si se deben modificar, false en caso contrario.</returns>
			static private bool NeedsToUpdateCredentials(Credentials ccAuth, Credentials auth)
			{
				if (ccAuth == null || ccAuth.User == null)
					return true; // si no existen la del callcontext, siempre las paso (sea null o no)

				if (auth == null)
					return false; // Ya existen y estas son null, no las cambio nunca

				return (ccAuth.User.EqualsWithPassword(auth.User) == false ||
						ccAuth.Mode != auth.Mode);
			}

			/// <summary>
			/// Establece el id de la transacción activa en el CallContext
			/// </summary>
			public static void SetCurrentTransaction(System.Guid g)
			{
				CmCallContext.Current.Get().mCurrentTransaction = g;
			}

			/// <summary>
			/// Limpia los datos de la transacción activa en el CallContext
			/// </summary>
			public static void CleanTransactionData()
			{
				CmCallContext context = CmCallContext.Current.Get();
				if (context == null)
					return;
				context.mCurrentTransaction = Constants.IMPLICIT_TRANSACTION;
				CmCallContext.Current.Set(context);
			}

			/// <summary>
			/// Establece el identificador de la organización seleccionada
			/// </summary>
			public static void SetOrganization(string organization)
			{
				if (CmCallContext.Current.Get() == null)
					return;
				CmCallContext.Current.Get().mOrganization = organization;
			}

			public static void SetNewEmptyCallContext(string organization)
			{
				Set(new CmCallContext()
				{
					mVersion = GetCommonTypesVersion(),
					mOrganization = organization
				});
			}

			/// <summary>
			/// SetCredentials runs first because it creates the context that the following lines
			/// dereference.
			/// </summary>
			public static void SetFromNetwork(
				Credentials credentials, string organization,
				SecurityContext ctx, string version,
				string machineName, Guid currentTransaction,
				short fullVersion, string importAuthor)
			{
				CmCallContext.Current.SetCredentials(credentials);
				CmCallContext.Current.SetOrganization(organization);
				CmCallContext.Current.Get().mSecurityCtx = ctx;
				CmCallContext.Current.Get().mVersion = version;
				CmCallContext.Current.Get().mMachineName = machineName;
				CmCallContext.Current.Get().mCurrentTransaction = currentTransaction;
				CmCallContext.Current.Get().mFullVersion = fullVersion;

				// The cached author SEID is reset only when the author actually changes, so
				// GetAuthor rebuilds it.
				if (CmCallContext.Current.Get().mImportAuthor != importAuthor)
				{
					CmCallContext.Current.Get().mImportAuthorSeid = null;
					CmCallContext.Current.Get().mImportAuthor = importAuthor;
				}
			}

			public static void Clean()
			{
				CmCallContext.Current.Set(null);
			}

			public static void SetClonedCallContext(CmCallContext original, string organization, Credentials creds)
			{
				CmCallContext ctx = Clone(original);
				ctx.mOrganization = organization;
				ctx.mUserCredentials = creds;
				CmCallContext.Current.Set(ctx);
			}

			public static CmCallContext Clone()
			{
				return Clone(CurrentThreadCC.Get());
			}

			#endregion
		}

		/// <summary>
		/// Gives tests access to private fields and builds contexts without going through the
		/// network path.
		/// </summary>
		public static class Testing
		{
			#region Static methods

			public static CmCallContext Create(
				Guid trId, string machineName,
				CmCallContext.SecurityContext securityCtx, Credentials credentials, string version)
			{
				return new CmCallContext()
				{
					mCurrentTransaction = trId,
					mMachineName = machineName,
					mSecurityCtx = securityCtx,
					mUserCredentials = credentials,
					mVersion = version
				};
			}

			public static CmCallContext CreateEmpty()
			{
				return new CmCallContext();
			}

			public static SEID GetUser(CmCallContext ctx)
			{
				if (ctx.mUserCredentials == null)
				{
					return null;
				}

				return ctx.mUserCredentials.User;
			}

			public static Credentials GetCredentials(CmCallContext ctx)
			{
				return ctx.mUserCredentials;
			}

			public static string GetMachineName(CmCallContext ctx)
			{
				return ctx.mMachineName;
			}

			public static CmCallContext.SecurityContext GetSecurityContext(CmCallContext ctx)
			{
				return ctx.mSecurityCtx;
			}

			public static Guid GetCurrentTransaction(CmCallContext ctx)
			{
				return ctx.mCurrentTransaction;
			}

			public static string GetVersion(CmCallContext ctx)
			{
				return ctx.mVersion;
			}

			/// <summary>
			/// Establece el CallContext de forma especial para tests unitarios
			/// </summary>
			public static void SetCallContextForTesting(
				SEID seid, SEIDWorkingMode mode, CmCallContext.SecurityContext ctx)
			{
				CmCallContext cc = new CmCallContext();
				cc.mVersion = GetCommonTypesVersion();
				Credentials auth = new Credentials(seid, mode);
				cc.mUserCredentials = auth;
				cc.mMachineName = string.Empty;
				cc.mSecurityCtx = ctx;
				CmCallContext.Current.Set(cc);
			}

			#endregion
		}

		/// <summary>
		/// Accessor para obtener campos del CallContext que son actualmente accedidos cuando se enviar un mensaje
		/// por tcp (objetos que no deben filtrarse con AttributesToIgnore)
		/// </summary>
		public static class ForTransport
		{
			#region Static methods

			/// <summary>
			/// With no context present, this reports the normal security context instead of
			/// failing.
			/// </summary>
			public static CmCallContext.SecurityContext GetSecurityContext()
			{
				if (CmCallContext.Current.Get() == null)
					return CmCallContext.SecurityContext.ctxNormal;
				return CmCallContext.Current.Get().mSecurityCtx;
			}

			public static string GetImportAuthor()
			{
				if (CmCallContext.Current.Get() == null)
					return null;
				return CmCallContext.Current.Get().mImportAuthor;
			}

			#endregion
		}

		public enum SecurityContext
		{
			ctxNormal,
			ctxGetInfoSetPermission,
			ctxImport
		}

		#endregion

		#region Variables

		/// <summary>
		/// The machine name is captured when the object is built, and deserialization overwrites it
		/// with the sender's value.
		/// </summary>
		Credentials mUserCredentials = null;
		string mOrganization = null;
		string mMachineName = CmEnvironment.MachineName;

		SecurityContext mSecurityCtx = SecurityContext.ctxNormal;
		SEID mImportAuthorSeid;
		string mImportAuthor = null;
		/// <summary>
		/// A fresh context starts in the implicit transaction.
		/// </summary>
		Guid mCurrentTransaction = Constants.IMPLICIT_TRANSACTION;

		string mVersion = string.Empty;
		short mFullVersion = 0;

		#endregion

		#region Constructors

		CmCallContext()
		{
		}

		#endregion
	}
}
