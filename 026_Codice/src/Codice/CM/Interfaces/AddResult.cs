namespace Codice.CM.Interfaces
{
    /// <summary>
    /// Result of an add operation.
    /// </summary>
    [System.Serializable]
    public class AddResult
    {
        /// <summary>
        /// Lista de info de las revisiones (en estructura plana) añadidas
        /// </summary>
		public System.Collections.IList ListRevInfos;

        /// <summary>
        /// Set when an after-trigger is present.
        /// </summary>
        public bool HasAfterTrigger = false;
    }
}
