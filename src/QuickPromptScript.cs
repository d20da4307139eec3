/*
 * Places the add-branch prompt panel on screen beside a chamber that has been opened, and shows
 * that panel's tooltip after a short hover delay. InitChamberPrompts hands off to one of two
 * placement routines. Septic tanks and soakaways go to the side nearest the mouse. Every other
 * drain style goes under the chamber, or above it near the bottom edge. Both routines measure the
 * chamber through the main camera and the prompt through the canvas camera, clamp against padded
 * screen edges and convert the result into the prompt parent's local space. The hover methods
 * share one coroutine handle, so only the latest delay can reveal the tooltip.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//This script makes all the prompts that appear when double clicking on a chamber
public class QuickPromptScript : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares this scratch buffer for GetWorldCorners; it is filled and
    /// read within one placement call, and nothing relies on its contents between calls.
    /// </summary>
    private static readonly Vector3[] fourCornersTemp = new Vector3[4];
    private enum PlacementSide
    {
        Top,
        Bottom,
        Left,
        Right,
    }
    
    [Header("Prompts")]
    public GameObject AddBranchPrompt;
    public GameObject AddBranchToolTip;

    UIServiceHub app;
    /// <summary>
    /// Handle of the pending tooltip delay, kept so a new hover or an exit can stop it before it
    /// fires.
    /// </summary>
    private Coroutine tooltipRoutine;
    private PlacementSide lastPlacementSide = PlacementSide.Top;
    private Canvas canvas;
    private Camera uiCam;

    void Awake()
    {
        app = FindFirstObjectByType<UIServiceHub>();
        canvas = GetComponentInParent<Canvas>();
        // Only a Screen Space - Camera canvas gets a camera; otherwise uiCam stays null, which
        // RectTransformUtility treats as an overlay canvas when converting points.
        uiCam = (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceCamera) ? canvas.worldCamera : null;
    }

    //Positions and activates the chamber prompt
    public void InitChamberPrompts(ChamberProperties chamber, float zoom)
    {
        AddBranchToolTip.SetActive(false);
        
        RectTransform chamberRect = chamber.GetComponent<RectTransform>();
        RectTransform promptRect = AddBranchPrompt.GetComponent<RectTransform>();

        // Uses Unity's overloaded null check; without both rects the method returns before the
        // prompt is shown.
        if (!chamberRect || !promptRect)
        {
            return;
        }

        //Positioning the chamber prompt next to the chamber
        if (chamber.drainStyle == DrainPlan.DrainStyle.SepticTank || chamber.drainStyle == DrainPlan.DrainStyle.Soakaway)
            PositionByClosestSide(chamberRect, promptRect);
        else
            PositionDefault(chamberRect, promptRect);

        AddBranchPrompt.SetActive(true);
    }

    public void HideAllPrompts()
    {
        AddBranchPrompt.SetActive(false);
        AddBranchToolTip.SetActive(false);
    }

    /// <summary>
    /// Centres the prompt horizontally on the chamber and puts it under the chamber on screen,
    /// flipping it above when it would come within 100 px of the bottom edge.
    /// </summary>
    void PositionDefault(RectTransform chamberRect, RectTransform promptRect)
    {
        RectTransform parentRT = promptRect.parent as RectTransform;

        //Get four corners of chamber
        chamberRect.GetWorldCorners(fourCornersTemp);

        //Evaluate min y, max y, and avg x as screen point
        float minY = float.MaxValue;
        float maxY = float.MinValue;
        Vector2 centerScreenPosition = Vector2.zero;

        for (int i = 0; i < 4; i++)
        {
            Vector2 pointScreenPosition = Camera.main.WorldToScreenPoint(fourCornersTemp[i]);

            if (pointScreenPosition.y < minY)
                minY = pointScreenPosition.y;

            if (pointScreenPosition.y > maxY)
                maxY = pointScreenPosition.y;

            centerScreenPosition += pointScreenPosition;
        }
        centerScreenPosition /= 4f;

        //Positioning prompt below and above the chamber
        Vector2 topPos = new Vector2(centerScreenPosition.x, minY);
        // Screen y grows upward from the bottom, so topPos carries the chamber's lowest screen y
        // and botPos its highest.
        Vector2 botPos = new Vector2(centerScreenPosition.x, maxY);

        //Positioning tooltip of certain amount of pixels from mouse
        promptRect.GetWorldCorners(WorldToUIPositioner.Corners);
        Vector2 min = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[0]);
        Vector2 max = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[2]);
        // Corners 0 and 2 are bottom-left and top-right, so these give the prompt's on-screen
        // pixel size with canvas scaling included.
        float scaledPanelWidth = Mathf.Abs(max.x - min.x);
        float scaledPanelHeight = Mathf.Abs(max.y - min.y);

        float zoom = app.panScript.CurrentZoom;
        float tarNormFactor = Mathf.InverseLerp(app.panScript.minZoom, app.panScript.maxZoom, zoom);
        // InverseLerp clamps zoom to 0..1 between minZoom and maxZoom, so the gap shrinks from 15
        // px at minZoom to 2 px at maxZoom, 8.5 px halfway.
        float gapFromChamber = Mathf.Lerp(15f, 2f, tarNormFactor);

        //puts the tip of the tooltip near the ground, otherwise, put the bottom of the tooltip as close as possible to the ground.

        Vector2 chosenScreenPos = topPos;
        chosenScreenPos.y -= (scaledPanelHeight * 0.5f + gapFromChamber);
        float edgePadding = 100f;
        // With minY 150, height 60 and gap 15 the centre lands at 105 and stays below; with minY
        // 120 it would be 75, under the padding, so it moves above maxY instead.
        if (chosenScreenPos.y < edgePadding) //If chosen is too close to the ground, put in above
        {
            chosenScreenPos = botPos;
            chosenScreenPos.y += (scaledPanelHeight * 0.5f + gapFromChamber);
        }
        // Keeps the panel at least 100 px inside the left and right screen edges; the vertical
        // position is not clamped here.
        chosenScreenPos.x = Mathf.Clamp(chosenScreenPos.x, scaledPanelWidth * 0.5f + edgePadding, Screen.width - scaledPanelWidth * 0.5f - edgePadding);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, chosenScreenPos, uiCam, out var uiLocal);
        promptRect.localPosition = new Vector3(uiLocal.x, uiLocal.y, promptRect.localPosition.z);
    }

    /// <summary>
    /// Attaches the prompt to whichever side of the chamber's screen rectangle is nearest the
    /// mouse, sliding along that side with the cursor and keeping a fixed 25 px gap.
    /// </summary>
    void PositionByClosestSide(RectTransform chamberRect, RectTransform promptRect)
    {
        RectTransform parentRT = promptRect.parent as RectTransform;
        Vector2 mousePos = Input.mousePosition;

        //Get four corners of chamber
        chamberRect.GetWorldCorners(fourCornersTemp);

        //Evaluate min/max x, min/max y, and average as screen point
        float leftX = float.MaxValue;
        float rightX = float.MinValue;
        float minY = float.MaxValue;
        float maxY = float.MinValue;
        Vector2 centerScreenPosition = Vector2.zero;

        for (int i = 0; i < 4; i++)
        {
            Vector2 pointScreenPosition = Camera.main.WorldToScreenPoint(fourCornersTemp[i]);
            centerScreenPosition += pointScreenPosition;

            leftX = Mathf.Min(leftX, pointScreenPosition.x);
            rightX = Mathf.Max(rightX, pointScreenPosition.x);

            minY = Mathf.Min(minY, pointScreenPosition.y);
            maxY = Mathf.Max(maxY, pointScreenPosition.y);
        }
        centerScreenPosition /= 4f;

        //Positioning tooltip of certain amount of pixels from mouse
        promptRect.GetWorldCorners(WorldToUIPositioner.Corners);
        Vector2 min = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[0]);
        Vector2 max = RectTransformUtility.WorldToScreenPoint(uiCam, WorldToUIPositioner.Corners[2]);
        float scaledPanelWidth = Mathf.Abs(max.x - min.x);
        float scaledPanelHeight = Mathf.Abs(max.y - min.y);

        float gapFromChamber = 25f;

        // Signed distances are positive while the mouse is inside the chamber's screen rectangle;
        // only their absolute values are compared, so a cursor just outside an edge also counts as
        // near it.
        float distLeft = mousePos.x - leftX;
        float distRight = rightX - mousePos.x;
        float distBot = mousePos.y - minY;
        float distTop = maxY - mousePos.y;

        float absDistLeft = Mathf.Abs(distLeft);
        float absDistRight = Mathf.Abs(distRight);
        float absDistBot = Mathf.Abs(distBot);
        float absDistTop = Mathf.Abs(distTop);

        // Ties are settled in the order left, right, bottom, top. Example: chamber x 200..300, y
        // 100..180, mouse (210, 150) gives 10, 90, 50, 30, so Left wins.
        if (absDistLeft <= absDistRight && absDistLeft <= absDistBot && absDistLeft <= absDistTop) //Mouse closest to the left
        {
            lastPlacementSide = PlacementSide.Left;
        }
        else if(absDistRight <= absDistBot && absDistRight <= absDistTop) //Mouse closest to the right
        {
            lastPlacementSide = PlacementSide.Right;
        }
        else if (absDistBot <= absDistTop) //Mouse closest to the bottom
        {
            lastPlacementSide = PlacementSide.Bottom;
        }
        else //Mouse closest to the top
        {
            lastPlacementSide = PlacementSide.Top;
        }

        Vector2 targetScreenPos = Vector2.zero;

        float edgePadding = 80f;
        switch (lastPlacementSide)
        {
            case PlacementSide.Top:

                targetScreenPos.x = Mathf.Clamp(mousePos.x, scaledPanelWidth * 0.5f + edgePadding, Screen.width - scaledPanelWidth * 0.5f - edgePadding);
                targetScreenPos.y = maxY + scaledPanelHeight * 0.5f + gapFromChamber;
                break;

            case PlacementSide.Bottom:
                targetScreenPos.x = Mathf.Clamp(mousePos.x, scaledPanelWidth * 0.5f + edgePadding, Screen.width - scaledPanelWidth * 0.5f - edgePadding);
                targetScreenPos.y = minY - scaledPanelHeight * 0.5f - gapFromChamber;
                break;

            // Side placements follow the mouse vertically, clamped 80 px inside the top and bottom
            // edges, with the panel's near edge 25 px from the chamber.
            case PlacementSide.Left:
                targetScreenPos.y = Mathf.Clamp(mousePos.y, scaledPanelHeight * 0.5f + edgePadding, Screen.height - scaledPanelHeight * 0.5f - edgePadding);
                targetScreenPos.x = leftX - scaledPanelWidth * 0.5f - gapFromChamber;
                break;

            case PlacementSide.Right:
                targetScreenPos.y = Mathf.Clamp(mousePos.y, scaledPanelHeight * 0.5f + edgePadding, Screen.height - scaledPanelHeight * 0.5f - edgePadding);
                targetScreenPos.x = rightX + scaledPanelWidth * 0.5f + gapFromChamber;
                break;

            default:
                break;
        }

        // This final clamp keeps the panel 80 px from every screen edge and overrides the chamber
        // gap, so near an edge the panel can be pushed over the chamber.
        targetScreenPos.x = Mathf.Clamp(targetScreenPos.x, scaledPanelWidth * 0.5f + edgePadding, Screen.width - scaledPanelWidth * 0.5f - edgePadding);
        targetScreenPos.y = Mathf.Clamp(targetScreenPos.y, scaledPanelHeight * 0.5f + edgePadding, Screen.height - scaledPanelHeight * 0.5f - edgePadding);

        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRT, targetScreenPos, uiCam, out var uiLocal);
        promptRect.localPosition = new Vector3(uiLocal.x, uiLocal.y, promptRect.localPosition.z);
    }

    /// <summary>
    /// Restarting the delay on every hover means leaving and re-entering within 0.5 s never shows
    /// the tooltip early.
    /// </summary>
    public void AddBranchHover()
    {
        AddBranchToolTip.SetActive(false);

        if (tooltipRoutine != null)
        {
            StopCoroutine(tooltipRoutine);
        }

        tooltipRoutine = StartCoroutine(TooltipDelay());
    }

    public void AddBranchHoverExit()
    {
        if (tooltipRoutine != null)
        {
            StopCoroutine(tooltipRoutine);
        }

        AddBranchToolTip.SetActive(false);
    }

    private System.Collections.IEnumerator TooltipDelay()
    {
        yield return new WaitForSeconds(0.5f);

        AddBranchToolTip.SetActive(true);
    }

    public void editChamberPromptClicked()
    {
        if (app.drainageTool.currentNode == null) return;

        ChamberProperties currentChamber = app.drainageTool.currentNode;
    }
}
