/*
 * Animates two portrait images so the chosen one is brought to the front, tinted full white and
 * enlarged, while the other is dimmed to dark gray and shrunk. Every colour, size and position
 * change is a one-second DOTween tween on the Image or its RectTransform. The two branches mirror
 * each other with slightly different sizes and positions for each portrait.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PortraitSelector : MonoBehaviour {
    [SerializeField] private Image m_male = null;
    [SerializeField] private Image m_female = null;

    /// <summary>
    /// Any value other than Male, including None, takes the female branch.
    /// </summary>
    public void Choose(PlayerData.Genders gender) {
        if(gender == PlayerData.Genders.Male) {
            // Becoming the last sibling makes this image render after, and so above, the earlier
            // siblings under its parent, so the enlarged portrait overlaps the other one.
            m_male.transform.SetAsLastSibling();

            m_male.DOColor(Color.white, 1f);
            // A 0.3 gray tint multiplies the sprite's colours to darken the portrait that was not
            // chosen, while alpha stays at 1.
            m_female.DOColor(new Color(0.3f,0.3f,0.3f,1), 1f);

            (m_male.transform as RectTransform).DOSizeDelta(new Vector2(845, 1982), 1f);
            (m_male.transform as RectTransform).DOAnchorPos(new Vector2(388, -692), 1f);

            (m_female.transform as RectTransform).DOSizeDelta(new Vector2(734, 1714), 1f);
            (m_female.transform as RectTransform).DOAnchorPos(new Vector2(-341, -583), 1f);
        } else {
            // The female portrait is brought forward here, so it overlaps the male one.
            m_female.transform.SetAsLastSibling();

            m_male.DOColor(new Color(0.3f, 0.3f, 0.3f, 1), 1f);
            m_female.DOColor(Color.white, 1f);

            (m_male.transform as RectTransform).DOSizeDelta(new Vector2(731, 1714), 1f);
            (m_male.transform as RectTransform).DOAnchorPos(new Vector2(318, -583), 1f);

            (m_female.transform as RectTransform).DOSizeDelta(new Vector2(880, 2055), 1f);
            (m_female.transform as RectTransform).DOAnchorPos(new Vector2(-414, -754), 1f);
        }
    }
} 
