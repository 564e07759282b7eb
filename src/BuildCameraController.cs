/*
 * Drives an orthographic camera from a horizontal ScrollRect. While the scroll is dragged, its
 * normalized position is mapped onto a piecewise path through preset camera positions and
 * orthographic sizes. The interpolation steps, positions and sizes come in through three setters
 * and are indexed in parallel, so they need matching lengths and must be set before a drag starts.
 * When a drag ends, a fast swipe asks ShipyardUI for the next or previous ship, and a slow one
 * shows the slot whose step is nearest. SetPosition tweens the scroll to a slot's step, and the
 * input handlers do nothing until the first-time flow reaches AfterFlow.
 */
using TorveTor;
using System;
using System.Collections.Generic;
using UI.Popup;
using Holoville.HOTween;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms.Impl;
using UnityEngine.UI;

public class BuildCameraController : NonPersistentSingleton<BuildCameraController>
{
    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private Camera m_camera;

    private List<Vector3> m_positions;

    [SerializeField] private RectTransform m_rect;

    [SerializeField] private float m_rectUnitToPixelMultiplier = 100.0f;

    private float m_target;

    private int m_slot;
    private Vector3 m_highestPosition;
    private bool m_wasDragged;
    private bool m_isDragged;

    private List<float> m_interpolationSteps;
    private List<float> m_cameraSizes;


    // Update is called once per frame
    private void Update()
    {
        if (m_isDragged == true)
        {
            var currentPosition = m_scrollRect.horizontalNormalizedPosition;

            float minL = 0;
            float maxL = 1;
            int index = 0;

            // Scans from the second-to-last step down for the first step below the scroll
            // position, which gives the segment between step i and i+1; if no step is below, index
            // 0 with the range 0 to 1 is used. Example: steps 0, 0.5, 1 and position 0.75 pick i =
            // 1, so fraction is 0.5 and the camera sits halfway between positions 1 and 2.
            for (int i = m_interpolationSteps.Count - 2; i >= 0; --i)
            {
                if (m_interpolationSteps[i] < currentPosition)
                {
                    index = i;
                    minL = m_interpolationSteps[i];
                    maxL = m_interpolationSteps[i + 1];
                    break;
                }
            }

            float fraction = (currentPosition - minL) / (maxL - minL);


            var firstPos = m_positions[index];
            // With a single position both ends are the same element, which keeps index + 1 from
            // running past the list.
            var secondPos = m_positions.Count > 1 ? m_positions[index + 1] : m_positions[index];


            // Vector3.Lerp and Mathf.Lerp clamp the fraction to 0..1, so overscrolling past either
            // end holds the camera at that end stop.
            var newPos = Vector3.Lerp(firstPos, secondPos, fraction);

            var firstSize = m_cameraSizes[index];
            var secondSize = m_cameraSizes.Count > 1 ? m_cameraSizes[index + 1] : m_cameraSizes[index];

            var newSize = Mathf.Lerp(firstSize, secondSize, fraction);

            m_camera.orthographicSize = newSize;
            m_camera.transform.position = newPos;

            // Scroll speed follows the zoom, e.g. size 20 gives sensitivity 2.
            m_scrollRect.scrollSensitivity = m_camera.orthographicSize / 10.0f;
        }
    }


    /// <summary>
    /// Returns the index of the step closest to p by a linear scan; ties keep the lower index and
    /// an empty list returns 0.
    /// </summary>
    private int FindNearest(float p)
    {
        float nearestDistance = float.MaxValue;
        int nearest = 0;
        for (int i = 0; i < m_interpolationSteps.Count; i++)
        {
            var step = m_interpolationSteps[i];
            var distance = Mathf.Abs(step - p);

            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = i;
            }
        }

        return nearest;
    }


    public void OnDrag()
    {
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() < FirstTimeFlow.FlowState.AfterFlow)
        {
            return;
        }

        m_isDragged = true;
        // Stops running tweens on the camera, its transform and the scroll so they don't move them
        // against the drag.
        HOTween.Kill(m_camera.transform);
        HOTween.Kill(m_camera);
        HOTween.Kill(m_scrollRect);
    }


    public void EndDrag()
    {
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() < FirstTimeFlow.FlowState.AfterFlow)
        {
            return;
        }

        m_isDragged = false;
        m_wasDragged = true;

        // Horizontal velocity beyond 300 counts as a swipe; negative velocity, with the content
        // moving left, goes to the next ship.
        if (Mathf.Abs(m_scrollRect.velocity.x) > 300f)
        {
            // Swipe
            if (m_scrollRect.velocity.x < 0)
            {
                UI.ShipyardUI.Instance.NextShip();
            }
            else
            {
                UI.ShipyardUI.Instance.PreviousShip();
            }
        }
        else
        {
            // Not enough velocity, slide last slot
            UI.ShipyardUI.Instance.ShowSlot(FindNearest(this.m_scrollRect.horizontalNormalizedPosition));
        }
    }

    public void OnClick()
    {
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() < FirstTimeFlow.FlowState.AfterFlow)
        {
            return;
        }

        if (m_isDragged == false)
        {
            UI.ShipyardUI.Instance.ShipClicked();
        }
    }


    public void Enable()
    {
        m_scrollRect.gameObject.SetActive(true);
    }


    public void Disable()
    {
        m_isDragged = false;
        m_scrollRect.gameObject.SetActive(false);
    }


    public void SetPosition(int slot)
    {
        if (m_interpolationSteps.Count > 0 && slot < m_interpolationSteps.Count)
        {

            // The content width grows with the number of steps, e.g. 5 steps at 100 give a width
            // of 500 and a fixed height of 1150.
            m_rect.sizeDelta = new Vector2(m_interpolationSteps.Count * m_rectUnitToPixelMultiplier, 1150);
            
            HOTween.To(m_scrollRect,
                        NonPersistentSingleton<BuildCamera>.Instance.zoomOutDuration,
                        "horizontalNormalizedPosition",
                       m_interpolationSteps[slot]);
        }

        // Drag flags are cleared even when the slot is out of range and no tween starts.
        m_isDragged = false;
        m_wasDragged = false;
    }


    public void SetPositions(List<Vector3> positions)
    {
        this.m_positions = positions;
    }

    internal void SetInterpolationSteps(List<float> interpolationSteps)
    {
        m_interpolationSteps = interpolationSteps;
    }

    internal void SetCameraSizes(List<float> cameraSizes)
    {
        m_cameraSizes = cameraSizes;
    }
}
