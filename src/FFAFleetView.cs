/*
 * Shows the FFA fleet as a row of slot images: sets each slot's sprite, adds destroyed markers
 * beside a slot's image, and resets every slot to the empty sprite held by the FFASetup singleton.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FFAFleetView : MonoBehaviour
{
    [SerializeField] List<Image> m_slotIcons;
    [SerializeField] GameObject m_destroyedIcon;
    [SerializeField] GameObject m_destroyedIconSlot0;

    public void SetSlotIcon(int slot, Sprite icon)
    {
        m_slotIcons[slot].sprite = icon;
    }

    public void ShowDestroyedIcon(int slot)
    {
        // Slot 0 gets its own marker prefab; the copy is parented to the image's parent, so it
        // sits as a sibling of the image with its local layout kept.
        var destroyedIcon = Instantiate((slot == 0) ? m_destroyedIconSlot0 : m_destroyedIcon);
        destroyedIcon.gameObject.SetActive(true);
        destroyedIcon.transform.SetParent(m_slotIcons[slot].transform.parent, false);
    }

    internal void Clear()
    {
        foreach (var icon in m_slotIcons)
        {
            foreach(Transform child in icon.transform.parent)
            {
                // Only children named Icon and Flag survive, so every added marker is removed.
                if (!child.name.Equals("Icon") && !child.name.Equals("Flag"))
                    Destroy(child.gameObject);
            }
            icon.sprite = NonPersistentSingleton<FFASetup>.Instance.emptySlotIcon;
        }    
    }
}
