/*
 * An empty class whose only member is a parameterless constructor.
 */
namespace com.lordelix.TIAD
{
	using UnityEngine;

	public class TrapModifierValues
	{
		public TrapModifierValues() { }
	}
}
