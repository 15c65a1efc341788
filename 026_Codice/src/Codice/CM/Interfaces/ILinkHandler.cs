using Codice.CM.Common;

namespace Codice.CM.Interfaces
{
	/// <summary>
	/// Provides the methods to handle a repository Links.
	/// </summary>
	public interface ILinkHandler
	{
		/// <summary>
		/// Gets all attributes from an existing link.
		/// </summary>
		/// <param name="repId">
		/// <see cref="RepId"/> of the repository the link belongs to.
		/// </param>
		/// <param name="linkId">Id (number) of the link to find.</param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the link could not be found on the repository.
		/// </exception>
		LinkInfo GetLinkInfo(RepId repId, long linkId);

		/// <summary>
		/// Gets all attributes from an existing link.
		/// </summary>
		/// <param name="repId">
		/// <see cref="RepId"/> of the repository the link belongs to.
		/// </param>
		/// <param name="lnkName">Name of the link to find.</param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the link wasn't found on the repository.
		/// </exception>
		LinkInfo GetLinkInfoByName(RepId repId, string lnkName);

		/// <summary>
		/// Gets the complete list (an array of <see cref="LinkInfo"/>) of 
		/// the links on a repository.
		/// </summary>
		/// <param name="repId">
		/// <see cref="RepId"/> of the repository the links list belongs to.
		/// </param>
		LinkInfo[] GetLinkList(RepId repId);
	}
}
