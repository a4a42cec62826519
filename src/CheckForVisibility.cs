/*
 * Switches a Spine skeleton, a renderer and a canvas on this object on or off according to
 * visibility. By default it checks, every timeToCheck seconds, whether the rect's bounds,
 * converted from UI units to world units, fall inside the main camera's frustum. The alternative
 * method listens to global visibility items and hides the renderer while a canvas with a higher
 * sorting order reports that it is shown; useBoth runs both methods. OnDestroy removes the
 * subscriptions made in Start, and they are rebuilt whenever the global list signals a change.
 */
using System;
using UnityEngine;

public class CheckForVisibility : MonoBehaviour
{
    public RectTransform rectTransform;
    public float timeToCheck = 0.25f;
    public bool useAlternativeMethod;
    public bool useBoth;

    private Camera cameraToTest;
    /// <summary>
    /// Frustum planes are computed once in Start, so later camera moves or zoom changes are not
    /// reflected in the checks.
    /// </summary>
    private Plane[] planes;
    /// <summary>
    /// Screen pixels per world unit, found by dividing the screen height by the camera's full
    /// orthographic height; 1080 px over size 5 gives 108.
    /// </summary>
    private float fUiUnitToWorldUnit;
    private Bounds buttonBounds;
    private SkeletonAnimation skeletonAnim;
    private Renderer renderer;
    private Canvas canvas;

    // Use this for initialization
    void Start ()
    {
        skeletonAnim = gameObject.GetComponent<SkeletonAnimation>();
        canvas = gameObject.GetComponent<Canvas>();

        if (useAlternativeMethod || useBoth)
        {
            renderer = gameObject.GetComponent<Renderer>();
            // This subscription and the per-item ones exist only in the alternative or combined
            // mode.
            Global.GlobalVariables.OnUpdateVisibilityItems += UpdateVisibilityItems;

            for (int i = 0; i < Global.GlobalVariables.visibilityItems.Count; i++)
            {
                Global.GlobalVariables.visibilityItems[i].OnVisibilityChanged += ChangeVisibility;
            }
        }

        if(rectTransform != null)
        {
            // Setup
            cameraToTest = GameObject.Find("Main Camera").GetComponent<Camera>();
            planes = GeometryUtility.CalculateFrustumPlanes(cameraToTest);
            fUiUnitToWorldUnit = ((float)Screen.height) / (cameraToTest.orthographicSize * 2);
            buttonBounds = new Bounds(new Vector3(rectTransform.position.x, rectTransform.position.y, rectTransform.position.z), new Vector3(rectTransform.sizeDelta.x / fUiUnitToWorldUnit, rectTransform.sizeDelta.y / fUiUnitToWorldUnit, 1));
        }

        // Polling runs unless only the alternative method is chosen, and only when a rect is
        // assigned, because the bounds are built from it.
        if(!useAlternativeMethod || useBoth)
        {
            if(rectTransform != null)
            {
                InvokeRepeating("CheckVisibility", 0f, timeToCheck); // Some objects need super performance, this allows to toggle visibility checks
            }
        }
	}

    private void CheckVisibility()
    {
        // Update it
        buttonBounds.center = new Vector3(rectTransform.position.x, rectTransform.position.y, rectTransform.position.z);
        // Size is the rect's sizeDelta divided by pixels per unit, so a 216x108 rect at 108 gives
        // 2x1 world units; depth 1 keeps the flat box testable.
        buttonBounds.size = new Vector3(rectTransform.sizeDelta.x / fUiUnitToWorldUnit, rectTransform.sizeDelta.y / fUiUnitToWorldUnit, 1);
        bool testPlanesAABB = GeometryUtility.TestPlanesAABB(planes, buttonBounds);

        if (skeletonAnim != null)
        {
            skeletonAnim.valid = testPlanesAABB;
        }

        if(renderer != null)
        {
            renderer.enabled = testPlanesAABB;
        }

        if(canvas != null)
        {
            canvas.enabled = testPlanesAABB;
        }
    }

    void ChangeVisibility(object source, VisibilityArgs e)
    {
        // Only renderers drawn below the reporting canvas react; a renderer drawn above it is left
        // unchanged.
        if(renderer != null && renderer.sortingOrder < e.canvas.sortingOrder)
        {
            if (skeletonAnim != null)
            {
                skeletonAnim.valid = !e.isVisible;
                // timeScale becomes 1 while the item is hidden and 0 while it is shown, which
                // pauses the animation underneath.
                skeletonAnim.timeScale = Convert.ToInt32(!e.isVisible);
            }

            renderer.enabled = !e.isVisible;
        }
    }

    /// <summary>
    /// Removing before adding leaves one subscription per item; adding twice would run
    /// ChangeVisibility twice per event.
    /// </summary>
    void UpdateVisibilityItems()
    {
        // Unsubscribe from current ones
        for (int i = 0; i < Global.GlobalVariables.visibilityItems.Count; i++)
        {
            // Only this instance's handler is removed; other listeners keep theirs.
            Global.GlobalVariables.visibilityItems[i].OnVisibilityChanged -= ChangeVisibility;
        }

        // Resubscribe to current ones
        for (int i = 0; i < Global.GlobalVariables.visibilityItems.Count; i++)
        {
            Global.GlobalVariables.visibilityItems[i].OnVisibilityChanged += ChangeVisibility;
        }
    }

    public void OnDestroy()
    {
        CancelInvoke("CheckVisibility");

        if(useAlternativeMethod || useBoth)
        {
            for (int i = 0; i < Global.GlobalVariables.visibilityItems.Count; i++)
            {
                // Only this instance's handler is removed; other live instances stay subscribed.
                Global.GlobalVariables.visibilityItems[i].OnVisibilityChanged -= ChangeVisibility;
            }
        }

        // Runs in every mode; removing a handler that was never added has no effect on a C# event.
        Global.GlobalVariables.OnUpdateVisibilityItems -= UpdateVisibilityItems;
    }
}
