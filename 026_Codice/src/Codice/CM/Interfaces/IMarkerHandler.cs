using Codice.CM.Common;

namespace Codice.CM.Interfaces
{
	/// <summary>
	/// Provides the methods to handle a repository Markers.
	/// </summary>
	public interface IMarkerHandler
	{
		/// <summary>
		/// Checks if a Name already exists in the set of the markers.
		/// </summary>
		bool CheckMarkerExists(RepId repId, MarkerInfo mkInfo);

		/// <summary>
		/// Adds a new marker into a repositories markers collection when a history marker is created.
		/// </summary>
		MarkerInfo CreateMarker(RepId repId, MarkerInfo mkInfo);

		/// <summary>
		/// Creates a new marker into a repositories markers collection
		/// having the specified marker creation time.
		/// </summary>
		/// <param name="repId"> <see cref="RepId" /> of the repository the marker will belongs to</param>
		/// <param name="mkInfo"> new marker information </param>
		/// <param name="utcTimeTicks"> new marker creation time in Ticks</param>
		MarkerInfo CreateMarker(RepId repId, MarkerInfo mkInfo, ulong utcTimeTicks);

		/// <summary>
		/// Deletes an existing marker from a repositories markers collection.
		/// </summary>
		/// <param name="repId">The <see cref="RepId"/>of the repository the changeset
		/// belongs to.</param>
		/// <param name="markerId">id of an existing marker.</param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the marker wasn't found on the repository.
		/// </exception>
		void DeleteMarker(RepId repId, long markerId);

		/// <summary>
		/// Renames an existing marker on repositories markers collection.
		/// Modifies the marker's name attribute with the new name.
		/// </summary>
		/// <param name="repId">The <see cref="RepId"/>of the repository the changeset
		/// belongs to.</param>
		/// <param name="markerId">id of an existing marker.</param>
		/// <param name="newName"> new marker name.</param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the marker wasn't found on the repository.
		/// </exception>
		void RenameMarker(RepId repId, long markerId, string newName);

		/// <summary>
		/// Marks the changeset where the marker is. The marked changeset will be the only
		/// marked changeset inside the marker, because only one changeset
		/// per marker is allowed.
		/// </summary>
		/// <param name="repId"><see cref="RepId" /> of the repository the marker will be 
		/// marked on.</param>
		/// <param name="markerId">id of an existing marker.</param>
		/// <param name="csetId">id of an existing changeset.</param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the changeset or the marker wasn't found on the repository.
		/// </exception>
		void MarkChangeset(
			RepId repId, long markerId, long csetId);

		/// <summary>
		/// Gets the MarkerInfo of an existing marker.
		/// </summary>
		/// <param name="repId">
		/// <see cref="RepId"/> of the repository the marker belongs to.
		/// </param>
		/// <param name="markerId">Id (number) of the marker to find.</param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the changeset or the marker wasn't found on the repository.
		/// </exception>
		MarkerInfo GetMarkerInfo(RepId repId, long markerId);

		/// <summary>
		/// Gets the MarkerInfo of an existing marker by its name.
		/// </summary>
		/// <param name="repId">
		/// <see cref="RepId"/> of the repository the marker belongs to.
		/// </param>
		/// <param name="markerName">Name of the marker to find.</param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when changeset or marker wasn't found on the repository.
		/// </exception>
		MarkerInfo GetMarkerInfoByName(RepId repId, string markerName);

		/// <summary>
		/// Gets the complete list (array of <see cref="MarkerInfo"/>) of 
		/// markers on a repository.
		/// </summary>
		/// <param name="repId">
		/// <see cref="RepId"/> of the repository the list belongs to.
		/// </param>
		MarkerInfo[] GetMarkerList(RepId repId);
	}
}
