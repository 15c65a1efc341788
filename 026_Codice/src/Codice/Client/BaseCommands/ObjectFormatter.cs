/*
 * Holds the objects to format and a grid of strings with one row per object and one column per
 * field. Subclasses fill this grid column by column through resolver delegates.
 */
using System.Collections;

namespace Codice.Client.BaseCommands
{
    public class ObjectFormatter
    {
        public ObjectFormatter(
            IList result,
            string[] fields)
        {
            mFields = fields;
            // The list is copied into an array up front, so later changes to the caller's list do
            // not alter the rows.
            mObjects = new object[result.Count];
            result.CopyTo(mObjects, 0);
            mSolvedFields = new string[result.Count][];

            for (int i = 0; i < mSolvedFields.Length; i++)
                mSolvedFields[i] = new string[mFields.Length];
        }

        protected virtual void ResolveAllFieldInstances(
            int fieldIndex,
            FieldResolver resolver)
        {
            for (int i = 0; i < mObjects.Length; i++)
                mSolvedFields[i][fieldIndex] = resolver(mObjects[i]);
        }

        public virtual string[][] Resolve()
        {
            return null;
        }

        protected string[] mFields;
        protected object[] mObjects;
        protected string[][] mSolvedFields;
    }
}
