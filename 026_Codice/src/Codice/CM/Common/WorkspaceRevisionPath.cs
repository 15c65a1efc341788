using System;
using System.IO;

using Codice.CM.Common;
using Codice.Utils;

namespace Codice.CM.Common
{
	public class WorkspaceRevisionPath
	{
		/// <summary>
		/// Devuelve el directorio padre de un path.
		/// </summary>
		/// <param name="path">Path a partir del cual obtendremos el padre.</param>
		public static string GetParentDirectory(string path, char directorySeparator)
		{
			//raiz
			if (path == string.Empty)
				return path;

			//raiz
			if (path == directorySeparator.ToString())
				return path;

			// Root, a path with no separator, and a path with a single leading separator are all
			// handled before the path is cut.
			int index = path.LastIndexOf(directorySeparator);

			//no hay padre
			if (index == -1)
			{
				return string.Empty;
			}
			//el padre es el directorio raiz
			else if (index == 0)
			{
				return directorySeparator.ToString();
			}

			//obtenemos el subpath del padre
			string parentPath = path.Substring(0, index);

			//arreglamos el tema de los Path en Win X:\algo\algo\algo o similares
			if (parentPath.Length == 2 && parentPath[1] == ':')
				parentPath += directorySeparator;

			return parentPath;
		}

		/// <summary>
		/// The name is whatever follows the parent and one separator. For example, parent "/a" and
		/// full path "/a/b" give "b".
		/// </summary>
		public static string GetName(string parentPath, string fullPath, char directorySeparator)
		{
			// A drive root like "C:\" has its backslash dropped so that the +1 below skips exactly
			// one separator.
			if (parentPath.Length == 3 && parentPath[2] == '\\')
				parentPath = parentPath.Substring(0, parentPath.Length - 1);

			if (parentPath == directorySeparator.ToString())
				return fullPath.Substring(1, fullPath.Length - 1);

			return fullPath.Substring(
				parentPath.Length + 1,
				fullPath.Length - parentPath.Length - 1);
		}

	}
}
