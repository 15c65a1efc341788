/*
 * Static guard checks that throw when an argument or condition fails and return silently
 * otherwise. Parameter checks raise the standard Argument* exceptions, CheckCmNull raises a
 * CmException built from an id and arguments, and the Assert* methods raise a plain Exception with
 * a fixed or caller-supplied message. AssertTrue and AssertFalse both go through the private
 * AssertBoolean, and AssertFalse negates its input first.
 */
using System;

using Codice.CM.Common;

namespace Codice.CM.Common
{
	public class CmAssert
	{
		#region Static methods

		/// <summary>
		/// A null array means there is nothing to check. Otherwise the first null element throws,
		/// with its zero-based index as the parameter name: (a, null, c) reports "Argument number
		/// 1".
		/// </summary>
		public static void CheckForNullParams(params object[] paramsToCheck)
		{
			if(paramsToCheck == null)
				return;

			for(int i = 0; i < paramsToCheck.Length; i++)
			{
				if(paramsToCheck[i] == null)
					throw new ArgumentNullException("Argument number "+i);
			}
		}

		public static void CheckForNullParam(object paramToCheck)
		{
			if (paramToCheck == null)
				throw new ArgumentNullException();
		}

		public static void CheckForInvalidIds(params long[] idsToCheck)
		{
			if(idsToCheck == null)
				return;

			for(int i = 0; i < idsToCheck.Length; i++)
			{
				// Only the value -1 is rejected, and other negative ids pass. For (5, -1, 7) the
				// error names index 1 and carries -1 as the actual value.
				if(idsToCheck[i] == -1)
					throw new ArgumentOutOfRangeException("Argument number "+i,
														  idsToCheck[i],
														  "Invalid Id");
			}
		}

		public static void CheckCmNull(object target,
                                       string cmExceptionId,
                                       params object[] arguments)
        {
            if (target == null)
                throw new CmException(cmExceptionId, arguments);
        }

		/// <summary>
		/// The message is built with string.Format, so placeholders in exceptionMsg are filled from
		/// arguments in order.
		/// </summary>
		public static void CheckNull(object target, string exceptionMsg, params object[] arguments)
		{
			if(target == null)
				throw new Exception(string.Format(exceptionMsg, arguments));
		}

		public static void CheckForEmptyStringParam(string param)
		{
			AssertForEmptyString(param);
		}

		public static void AssertForEmptyString(string param)
		{
			if (string.IsNullOrEmpty(param))
				throw new ArgumentException("AssertForNullParams has found an empty string.");
		}

		public static void AssertForNullParams(params object[] paramsToCheck)
		{
			if(paramsToCheck == null)
				return;

			foreach(object param in paramsToCheck) {
				if(param == null)
					throw new Exception("AssertForNullParams has found a null param.");
			}
		}

		public static void AssertIsNotNull(object target)
		{
			AssertIsNotNull(target, string.Empty);
		}

		/// <summary>
		/// A null or empty message falls back to the default text, which is how the one-argument
		/// overload gets it.
		/// </summary>
		public static void AssertIsNotNull(object target, string message)
		{
			if(target == null)
				if(string.IsNullOrEmpty(message))
					throw new Exception("AssertIsNotNull has found a null object");
				else
					throw new Exception(message);
		}

		public static void AssertIsNull(object target, string message)
		{
			if(target != null)
				if(string.IsNullOrEmpty(message))
					throw new Exception("AssertIsNull has found a not null object.");
				else
					throw new Exception(message);
		}

		public static void AssertTrue(bool bCheck)
		{
			AssertTrue(bCheck, "AssertTrue has found a negative condition.");
		}

		public static void AssertTrue(bool bCheck, string message)
		{
			AssertBoolean(bCheck, message);
		}

		public static void AssertFalse(bool bCheck)
		{
			AssertFalse(bCheck, "AssertFalse has found a positive condition.");
		}

		public static void AssertFalse(bool bCheck, string message)
		{
			AssertBoolean(!bCheck, message);
		}

		static void AssertBoolean(bool bEquals, string message)
		{
			if (bEquals == false)
				throw new Exception(message);
		}

		/// <summary>
		/// Two nulls count as equal and a single null as unequal. Otherwise the result rests on
		/// expected's Equals, so a boxed int 1 and a boxed long 1 do not match.
		/// </summary>
		public static void AssertAreEqual(object expected, object actual, string message)
		{
			if(expected == null && actual == null)
				return;
			if(expected == null || actual == null)
				throw new Exception(message);
			if(!expected.Equals(actual)) {
				throw new Exception(message);
			}
		}
		#endregion

	}
}
