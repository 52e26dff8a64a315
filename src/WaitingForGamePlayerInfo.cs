/*
 * Fills a lobby slot with a player's name, body-coloured text, a hat-coloured background and a
 * live rendered portrait. SetDetails can be called again for another player: the portrait borrowed
 * from CharacterPortraitManager is kept and only re-customised. OnDestroy releases the portrait
 * and destroys the copied material.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace com.lordelix.TIAD
{
    public class WaitingForGamePlayerInfo : MonoBehaviour
    {
        [SerializeField]
        private Text playerNameText;
        
        [SerializeField]
        private RawImage playerPortrait;

        [SerializeField]
        private Image backgroundImage;
        
        private CharacterPortrait characterPortrait;
        
        public void SetDetails(GameObject playerObject)
        {
            playerNameText.text = playerObject.name;
            
            CharacterCustomise customise = playerObject.GetComponent<CharacterCustomise>();
            
            playerNameText.color = CustomisationOptions.Values.GetAccessoryColour(customise.BodyColor);
            
            backgroundImage.color = CustomisationOptions.Values.GetAccessoryColour(customise.HatColor);
            
            // The portrait stays hidden if the manager has none free, leaving only the name and
            // colours.
            playerPortrait.gameObject.SetActive(false);

            if (characterPortrait == null)
            {
                characterPortrait = CharacterPortraitManager.Instance.GetAvailablePortrait();
                
                if (characterPortrait != null)
                {
                    playerPortrait.texture = characterPortrait.StartRendering(256, 512);

                    // Copying the material gives this slot its own instance, which OnDestroy can
                    // destroy without touching the shared one.
                    playerPortrait.material = new Material(playerPortrait.material);
                }
            }
            
            if (characterPortrait != null)
            {
                characterPortrait.ApplyCustomisations(customise);
                
                playerPortrait.gameObject.SetActive(true);
            }
            
        }
        
        public void OnDestroy()
        {
            // The material copy exists only when a portrait was obtained, so both cleanups depend
            // on this check.
            if (characterPortrait != null)
            {
                Destroy(playerPortrait.material);
                characterPortrait.StopRendering();
            }
        }
    }
}
