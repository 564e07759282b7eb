/*
 * Shows a tutorial hand that either pulses in place or repeatedly plays a press, drag and release
 * motion, built as looping HOTween sequences on this component's transform and the hand image.
 * ScaleAtPosition and DragPoints each replace m_sequence with a new sequence. A pulse lasts until
 * EndScalingSequence, while any other sequence is killed by the next left mouse press in Update.
 * Points in the main camera's world are mapped into the UI camera's world through screen space.
 */
using UnityEngine;
using UnityEngine.UI;
using Holoville.HOTween;
using Utils;

public class HelpModuleDrag:NonPersistentSingleton<HelpModuleDrag>
{
	[SerializeField]
	private GameObject m_gameObject;
	[SerializeField]
	private Sprite m_handDown;
	[SerializeField]
	private Sprite m_handUp;
	[SerializeField]
	private Image m_image;
	
	private Sequence m_sequence;
	private bool m_scalingSequence;
	private bool m_playingDrag;
	private Vector3 m_origPos;
	
	void Start()
	{
		m_gameObject.SetActive (false);
		m_origPos = m_gameObject.transform.position;
	}
	
	public void ScaleAtPosition(Vector3 pos, bool transfer = true)
	{
		// Blocks the click-to-dismiss in Update until EndScalingSequence clears it.
		m_scalingSequence = true;
		m_gameObject.SetActive (true);
		// Restores full opacity, since the drag sequence ends by fading the image out.
		m_image.color = new Color(1f,1f,1f,1f);
		
		if(transfer) {
			pos = TransferCoordinates(pos);
		}
		
		m_gameObject.transform.position = pos;
		m_gameObject.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
		
		m_sequence = new Sequence ();
		// One 1.6s loop grows the scale from 0.5 to 1 and shrinks it back, repeating until killed.
		m_sequence.loops = int.MaxValue;
		m_sequence.Append(HOTween.To(transform, 0.8f, "localScale", new Vector3(1f,1f,1f)));
		m_sequence.Append(HOTween.To(transform, 0.8f, "localScale", new Vector3(0.5f,0.5f,0.5f)));
		m_sequence.Play ();
	}
	
	public void DragPoints(Transform start, Transform stop)
	{
		m_gameObject.SetActive (true);
		m_gameObject.transform.position = start.position;
		
		DebugWrapper.Log("start");
		
		m_playingDrag = true;
		m_sequence = new Sequence();	
		// One loop runs 4.5s: a 1s wait, 0.2s to scale up and place at the start, fade-in ending
		// at 1.6s, a 0.5s pause, a 1.5s move ending at 3.6s, a 0.5s pause, then a fade-out ending
		// at 4.5s.
		m_sequence.AppendInterval (1f);
		
		Vector3 stopPos = TransferCoordinates(stop.position);

		m_sequence.Append(HOTween.To(transform, 0.1f, "localScale", new Vector3(1.4f,1.4f,1.4f)));
		m_sequence.Append(HOTween.To(transform, 0.1f, "position", start.position));
		// Append returns the sequence length so far; inserting at fadeEnd-0.4 runs the shrink over
		// the same 0.4s as the fade-in.
		float fadeEnd = m_sequence.Append(HOTween.To(m_image, 0.4f, "color", new Color(1f,1f,1f,1f), false, EaseType.EaseOutQuad, 0f));
		m_sequence.Insert(fadeEnd-0.4f, HOTween.To(transform, 0.4f, "localScale", new Vector3(1f,1f,1f), false, EaseType.EaseOutQuad, 0f));
		
		m_sequence.AppendInterval (0.5f);
		m_sequence.Append(HOTween.To(transform, 1.5f, "position", stopPos, false, EaseType.EaseInOutQuad, 0f));
		
		m_sequence.AppendInterval (0.5f);
		fadeEnd = m_sequence.Append(HOTween.To(m_image, 0.4f, "color", new Color(1f,1f,1f,0f), false, EaseType.EaseInQuad, 0f));
		m_sequence.Insert(fadeEnd-0.4f, HOTween.To(transform, 0.4f, "localScale", new Vector3(1.4f,1.4f,1.4f), false, EaseType.EaseInQuad, 0f));
		m_sequence.loops = int.MaxValue;
		m_sequence.Play ();
		
	}
	
	private void HandUp()
	{
		m_image.sprite = m_handUp;
	}
	
	private void HandDown()
	{
		m_image.sprite = m_handDown;
	}
	
	void Update()
	{
		if (Input.GetMouseButtonDown(0) && !m_scalingSequence) { // left
			DebugWrapper.Log("kill");
			if (m_sequence != null) {
				m_sequence.Kill();
			}
			m_gameObject.SetActive(false);
			m_playingDrag = false;
		}
	}
	
	public void EndScalingSequence()
	{
		if(m_scalingSequence) {
			// Killed, as the next ScaleAtPosition or DragPoints replaces m_sequence with a new one.
			m_sequence.Kill();
			m_scalingSequence = false;
			m_gameObject.SetActive(false);
		}
	}
	
	private Vector3 TransferCoordinates(Vector3 pos)
	{
		Camera mainCam = Camera.main;
		Camera uiCam = GameObject.Find ("UI Camera").GetComponent<Camera> ();
		// The screen point keeps the main camera's depth as z, which ScreenToWorldPoint then takes
		// as the distance from the UI camera.
		Vector3 screenPos = mainCam.WorldToScreenPoint (pos);
		
		return uiCam.ScreenToWorldPoint (screenPos);
	}

	public bool IsPlaying()
	{
		return m_playingDrag;
	}
}
