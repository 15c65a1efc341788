/*
 * A MonoBehaviour component that declares no fields or behavior.
 */
using UnityEngine;

namespace Interection
{
	public class DraggableSpot : MonoBehaviour
	{
	}
}
