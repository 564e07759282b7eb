/*
 * Shows a hint by setting its text and playing the animator's Show state; any left mouse press
 * plays Hidden, whether or not the hint is up.
 */
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.UI;


public class BuildHelper : NonPersistentSingleton<BuildHelper>
{
    [SerializeField] private Animator m_animator;
    [SerializeField] private Text m_text;

    public void Show(string text)
    {
        m_text.text = text;
        m_animator.Play("Show");
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            m_animator.Play("Hidden");
        }
    }
}
