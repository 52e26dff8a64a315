using UnityEngine;

namespace com.lordelix.TIAD
{
    /// <summary>
    /// Trigger area that fires a fake flipper in the main menu.
    /// </summary>
	public class FakeTriggerArea : MonoBehaviour 
	{
		[SerializeField]
		private FakeFlipper flipper;

		private void OnTriggerEnter(Collider other)
		{
			// Note: Use attached rigidbody instead so that we don't accidentally fire when the carried flag interacts.
			if (other.attachedRigidbody == null)
			{
				return;
			}
			
			if (Tags.IsCharacter(other.attachedRigidbody.gameObject))
			{
				// The movement script is looked up on the collider's own object, not the
				// rigidbody's, so colliders without it never fire the flipper.
				var logic = other.gameObject.GetComponent<FakePlayerMovement>

					();
				if (logic != null && logic.IsVisible())
				{
					flipper.Trigger(other.gameObject);
				}
			}
		}
	}
}
