using System;
using Codice.CM.Common;

namespace Codice.CM.Interfaces
{
	/// <summary>
	/// Methods to handle triggers.
	/// </summary>
	public interface ITriggerHandler
	{
		/// <summary>
		/// Creates a new Trigger in the repository.
		/// </summary>
		/// <param name="trigger">
		/// A <see cref="TriggerInfo"/> structure containing the attributes
		/// of the trigger created.
		/// </param>
		TriggerInfo CreateTrigger(TriggerInfo trigger);

		/// <summary>
		/// Deletes a Trigger.
		/// </summary>
		/// <param name="trigger">
		/// A <see cref="TriggerInfo"/> structure containing the attributes
		/// of the trigger to be deleted.
		/// </param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the Condition has no entry on the repository <paramref name="trigger"/> .
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// Thrown when the Condition has no entry on the repository <paramref name="trigger"/> .
		/// </exception>
		void DeleteTrigger(TriggerInfo trigger);

		/// <summary>
		/// Modifies a specific Trigger.
		/// </summary>
		/// <param name="trigger">
		/// A <see cref="TriggerInfo"/> structure containing the attributes of the
		/// trigger to be modified.
		/// </param>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the Condition has no entry on the repository <paramref name="trigger"/> .
		/// </exception>
		/// <exception cref="System.ArgumentException">
		/// Thrown when the Condition has no entry on the repository <paramref name="trigger"/> .
		/// </exception>
		void UpdateTrigger(TriggerInfo trigger);

		/// <summary>
		/// Gets a Trigger from its id.
		/// </summary>
		/// <returns>
		/// A <see cref="TriggerInfo"/> containing the trigger information.
		/// </returns>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the Condition has no entry on the repository <paramref name="id"/> .
		/// </exception>
		TriggerInfo GetTriggerById(long id);

		/// <summary>
		/// Retrieves a specific trigger for a specified <paramref name="type"/>, 
		/// <paramref name="subtype"/>s and <paramref name="position"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="TriggerInfo"/> containing the trigger information.
		/// </returns>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the Condition has no entry on the repository <paramref name="type"/> .
		/// </exception>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the Condition has no entry on the repository <paramref name="subtype"/> .
		/// </exception>
		TriggerInfo GetTrigger(EnumTriggerType type, EnumTriggerEventType subtype, int position);

		/// <summary>
		/// Gets the complete list of the triggers defined that match a given type and (at least) 1 subtype.
		/// If this <paramref name="subtype"/> is 0 it doesn't do the filtering.
		/// </summary>
		/// <returns>
		/// An array of <see cref="TriggerInfo"/>.
		/// </returns>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the Condition has no entry on the repository <paramref name="type"/> .
		/// </exception>
		/// <exception cref="EntityNotFoundException">
		/// Thrown when the Condition has no entry on the repository <paramref name="subtype"/> .
		/// </exception>
		TriggerInfo[] GetTriggerList(
			EnumTriggerType type, EnumTriggerEventType subtype);

		/// <summary>
		/// Gets the complete list of the triggers defined.
		/// </summary>
		/// <returns>
		/// An array of <see cref="TriggerInfo"/>.
		/// </returns>
		TriggerInfo[] GetFullTriggerList();

		/// <summary>
		/// Launches the execution of after triggers for the objects changed/created in a
		/// transaction.
		/// </summary>
		/// <param name="trId">The Repository <see cref="Guid"/>transaction where the data were saved.</param>
		void ExecuteAfterTrigger(Guid trId);
	}
}
