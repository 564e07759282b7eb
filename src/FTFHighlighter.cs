/*
 * Plays tutorial highlight animations for the first-time flow. At Start it reads the highlight key
 * from the FirstTimeFlow data and dispatches to the matching highlight, and other code switches
 * highlights later through the public and internal methods. Most methods first put the highlight's
 * anchor back at top centre and then play a named state on the main animator, while the shipyard,
 * tech tree and accept-button animators are driven separately.
 */
using UnityEngine;

public class FTFHighlighter : NonPersistentSingleton<FTFHighlighter>
{
    [SerializeField] Animator m_animator;
    [SerializeField] RectTransform m_transform;
    
    [SerializeField] Animator m_acceptButtonAnimator;
    [SerializeField] Animator m_shipYardAnimator;
    [SerializeField] Animator m_techTreeAnimator;

	void Start ()
    {
        var highlight = BehaviourSingleton<FirstTimeFlow>.Instance.data.highlight;
        this.SetNormalAnchor();
        // A null or empty key means no highlight; the shipyard and tech tree keys fire those
        // animators' triggers without playing a state on the main animator.
        if (!string.IsNullOrEmpty(highlight))
        {
            if(highlight == "buyship")
                this.HighlightBuyShip();
            if (highlight == "buybutton")
                this.HighlightBuyButton();
            if (highlight == "battlebutton")
                this.HighlightBattleButton();
            if (highlight == "buildbutton")
                this.HighlightBuildButton();
            if (highlight == "shipyard")
                this.m_shipYardAnimator.SetTrigger("DoHighlight");
            if (highlight == "techtree")
                this.m_techTreeAnimator.SetTrigger("DoHighlight");
        }
	}
	
    public void StopHighlight()
    {
        m_animator.Play("Empty");
    }

    public void HighlightBuyShip()
    {
        this.SetNormalAnchor();
        m_animator.Play("HighlightBuyShip");
    }

    public void HighlightBuyButton()
    {
        this.SetNormalAnchor();
        m_animator.Play("HighlightBuy");
    }

    public void HighlightBattleButton()
    {
        this.SetNormalAnchor();
        m_animator.Play("HighlightBattle");
    }

    public void HighlightBuildButton()
    {
        this.SetNormalAnchor();
        m_animator.Play("HighlightBuild");
    }

    public void HighlightShipyardButton()
    {
        this.SetNormalAnchor();
        m_animator.Play("Empty");
        m_shipYardAnimator.SetTrigger("DoHighlight");
        // Also takes the tech tree out of its highlight so the two don't run together.
        m_techTreeAnimator.SetTrigger("ExitHighlight");
    }
    public void HighlightTechTreeButton()
    {
        this.SetNormalAnchor();
        m_animator.Play("HighlightResearch");
    }

    internal void HighlightTechUnlock()
    {
        
    }

    internal void HighlightNothing()
    {
        this.SetNormalAnchor();
        m_animator.Play("Empty");
        // Plays the default state on both side animators directly instead of sending them a
        // trigger.
        m_techTreeAnimator.Play("New State");
        m_shipYardAnimator.Play("New State");
    }

    internal void HighlightBuySlot()
    {
        this.SetNormalAnchor();
        m_animator.Play("HighlightBuySlot");
    }

    private void SetNormalAnchor()
    {
        // Top centre of the parent, the anchor every highlight except the right arrow uses.
        m_transform.anchorMin = new Vector2(0.5f, 1);
        m_transform.anchorMax = new Vector2(0.5f, 1);
    }

    internal void HighlightRightArrow()
    {
        // Anchors to the parent's right middle; the next call that runs SetNormalAnchor moves it
        // back.
        m_transform.anchorMin = new Vector2(1, 0.5f);
        m_transform.anchorMax = new Vector2(1, 0.5f);
        m_animator.Play("HighlightRightArrow");
    }

    internal void HighlightBuildAccept()
    {
        // Leaves the anchor and the main animator untouched.
        m_acceptButtonAnimator.SetTrigger("DoHighlight");
    }
}
