/*
 * Shows and hides in-vehicle mirror views, each made of a mirror camera, a UI panel, an optional
 * geometry object and, for the two side mirrors, a second side-view camera. Start switches all
 * cameras and geometry off and fills unassigned panels from OverlayManager.Instance. ViewMirror
 * runs a ShowMirror coroutine that shows one mirror, waits 12 seconds and hides it again. When
 * PlayerBusScript.BusInstance exists with OefenTerreinScene set, those timed paths do nothing, and
 * Update instead shows or hides all mirrors together on the M key. isViewingSides and
 * isViewingRear track what is shown, and the two-argument ViewMirror reads isViewingSides to hold
 * back rear requests.
 */
using UnityEngine;
using System.Collections;

public class MirrorManager : MonoBehaviour
{
    /// <summary>
    /// Chooses which mirror a call acts on; the switches here have cases only for LEFT, RIGHT and
    /// REAR, so LEFTSIDE or RIGHTSIDE turn nothing on.
    /// </summary>
    public enum Mirrors
    {
        LEFT,
        RIGHT,
        REAR,
        LEFTSIDE,
        RIGHTSIDE
    };

    public Camera leftMirrorCam;
    public Camera rightMirrorCam;
    public Camera leftSideViewCam;
    public Camera rightSideViewCam;
    public GameObject dobliMirror;
    public Camera dobliViewCam;
    public Camera rearViewCam;
    /// <summary>
    /// When left null, Start takes these panels from OverlayManager.Instance, and every SetActive
    /// call on them is unguarded, so they must be resolved before any mirror method runs.
    /// </summary>
    [HideInInspector]
    public GameObject rearPanel;
    [HideInInspector]
    public GameObject leftPanel;
    [HideInInspector]
    public GameObject rightPanel;
    /// <summary>
    /// Optional: every use of the three geometry objects is null-checked, unlike the cameras and
    /// panels.
    /// </summary>
    public GameObject LeftMirrorGeometry;
    public GameObject RightMirrorGeometry;
    public GameObject RearMirrorGeometry;

    /// <summary>
    /// One cached wait, reused by every run of the one-argument ShowMirror instead of a new
    /// allocation each time.
    /// </summary>
    private WaitForSeconds waitFor12Seconds = new WaitForSeconds(12f);
    /// <summary>
    /// True while a side mirror is shown; the two-argument ViewMirror drops rear requests while it
    /// is set.
    /// </summary>
    private bool isViewingSides;
    private bool isViewingRear;
    public bool menu;

    /// <summary>
    /// Cameras and geometry start off, while the panels are only looked up here and keep whatever
    /// active state they already have.
    /// </summary>
    private void Start()
    {
        leftMirrorCam.gameObject.SetActive(false);
        rightMirrorCam.gameObject.SetActive(false);
        rearViewCam.gameObject.SetActive(false);

        leftSideViewCam.gameObject.SetActive(false);
        rightSideViewCam.gameObject.SetActive(false);

        if (LeftMirrorGeometry != null)
        {
            LeftMirrorGeometry.SetActive(false);
        }
        if (RightMirrorGeometry != null)
        {
            RightMirrorGeometry.SetActive(false);
        }
        if (RearMirrorGeometry != null)
        {
            RearMirrorGeometry.SetActive(false);
        }

        if (rearPanel == null)
        {
            rearPanel = OverlayManager.Instance.rearMirrorPanel;
        }
        if (leftPanel == null)
        {
            leftPanel = OverlayManager.Instance.leftMirrorPanel;
        }
        if (rightPanel == null)
        {
            rightPanel = OverlayManager.Instance.rightMirrorPanel;
        }
    }

    private void Update()
    {
        // The null check comes first, so BusInstance is never dereferenced when it is absent;
        // outside the OefenTerreinScene the M key does nothing.
        if (PlayerBusScript.BusInstance != null && PlayerBusScript.BusInstance.OefenTerreinScene == true)
        {
            if (Input.GetKeyDown(KeyCode.M) && MenuManager.Instance.firstClick == true)
            {
                // Shows all mirrors only while paused, inside the bus and outside CollisionView;
                // in any other state the same key hides them all, so it is not a plain toggle.
                if (MenuManager.Instance.Paused == true && PlayerBusScript.BusInstance.OutsideBus == false && PlayerBusScript.BusInstance.CollisionView == false)
                {
                    ShowMirrorsForOefenTerrein(true);
                }
                else
                {
                    ShowMirrorsForOefenTerrein(false);
                }
            }
        }
    }

    /// <summary>
    /// Shows one mirror at once with no timer, or with activate false only clears. It first calls
    /// DisableAllMirrors, which skips its work in the OefenTerreinScene, so there the chosen mirror
    /// is added to whatever is already shown.
    /// </summary>
    public void EnableMirror(Mirrors mirror, bool activate)
    {
        DisableAllMirrors();

        if (activate)
        {
            switch (mirror)
            {
                case Mirrors.LEFT:

                    if (LeftMirrorGeometry != null)
                    {
                        LeftMirrorGeometry.SetActive(true);
                    }

                    leftPanel.SetActive(true);
                    leftMirrorCam.gameObject.SetActive(true);

                    leftSideViewCam.gameObject.SetActive(true);

                    isViewingSides = true;
                    break;
                case Mirrors.RIGHT:

                    if (RightMirrorGeometry != null)
                    {
                        RightMirrorGeometry.SetActive(true);
                    }
                    rightPanel.SetActive(true);
                    rightMirrorCam.gameObject.SetActive(true);

                    rightSideViewCam.gameObject.SetActive(true);

                    isViewingSides = true;
                    break;
                // The rear mirror has no side-view camera: only its panel, camera and geometry are
                // switched.
                case Mirrors.REAR:

                    rearPanel.SetActive(true);
                    rearViewCam.gameObject.SetActive(true);
                    if (RearMirrorGeometry != null)
                    {
                        RearMirrorGeometry.SetActive(true);
                    }

                    isViewingRear = true;
                    break;
            }
        }
    }

    /// <summary>
    /// Timed view used by the one-argument ViewMirror: outside the OefenTerreinScene it clears all
    /// mirrors, shows the chosen one, waits 12 seconds, keeps waiting while the vehicle is on an
    /// intersection, then hides only that mirror. Inside that scene it yields one frame and ends
    /// without touching anything.
    /// </summary>
    IEnumerator ShowMirror(Mirrors mirror)
    {
        if (PlayerBusScript.BusInstance == null || PlayerBusScript.BusInstance.OefenTerreinScene == false)
        {

            DisableAllMirrors();

            switch (mirror)
            {
                case Mirrors.LEFT:

                    if (LeftMirrorGeometry != null)
                    {
                        LeftMirrorGeometry.SetActive(true);
                    }

                    leftPanel.SetActive(true);
                    leftMirrorCam.gameObject.SetActive(true);

                    leftSideViewCam.gameObject.SetActive(true);

                    isViewingSides = true;
                    break;
                case Mirrors.RIGHT:

                    if (RightMirrorGeometry != null)
                    {
                        RightMirrorGeometry.SetActive(true);
                    }
                    rightPanel.SetActive(true);
                    rightMirrorCam.gameObject.SetActive(true);

                    rightSideViewCam.gameObject.SetActive(true);

                    isViewingSides = true;
                    break;
                case Mirrors.REAR:

                    rearPanel.SetActive(true);
                    rearViewCam.gameObject.SetActive(true);
                    if (RearMirrorGeometry != null)
                    {
                        RearMirrorGeometry.SetActive(true);
                    }

                    isViewingRear = true;
                    break;
            }

            yield return waitFor12Seconds;

            // IsOnIntersection is read again every frame, so a timer that expires mid-intersection
            // keeps the mirror up until the vehicle has left it.
            if (Player.Instance.Vehicle.IsOnIntersection)
            {
                while (Player.Instance.Vehicle.IsOnIntersection)
                {
                    yield return null;
                }
            }

            // Hides only the mirror this run showed; mirrors turned on meanwhile by other calls
            // stay as they are.
            switch (mirror)
            {
                case Mirrors.LEFT:

                    if (LeftMirrorGeometry != null)
                    {
                        LeftMirrorGeometry.SetActive(false);
                    }
                    leftPanel.SetActive(false);
                    leftMirrorCam.gameObject.SetActive(false);

                    leftSideViewCam.gameObject.SetActive(false);

                    isViewingSides = false;
                    break;
                case Mirrors.RIGHT:

                    if (RightMirrorGeometry != null)
                    {
                        RightMirrorGeometry.SetActive(false);
                    }

                    rightPanel.SetActive(false);
                    rightMirrorCam.gameObject.SetActive(false);
                    rightSideViewCam.gameObject.SetActive(false);

                    isViewingSides = false;
                    break;
                case Mirrors.REAR:

                    rearPanel.SetActive(false);
                    rearViewCam.gameObject.SetActive(false);


                    if (RearMirrorGeometry != null)
                    {
                        RearMirrorGeometry.SetActive(false);
                    }

                    isViewingRear = false;
                    break;
            }
        }
        else
        {
            yield return null;
        }
    }

    /// <summary>
    /// Does not clear other mirrors first, so a side mirror can join one already shown. With
    /// adjustment true the rear mirror is hidden before the chosen one appears. The hold is a flat
    /// 12 seconds with no intersection wait, and only the chosen mirror is hidden afterwards.
    /// </summary>
    IEnumerator ShowMirror(Mirrors mirror, bool adjustment)
    {
        if (PlayerBusScript.BusInstance == null || PlayerBusScript.BusInstance.OefenTerreinScene == false)
        {
            if (adjustment)
            {
                rearPanel.SetActive(false);
                rearViewCam.gameObject.SetActive(false);
                if (RearMirrorGeometry != null)
                {
                    RearMirrorGeometry.SetActive(false);
                }


                isViewingRear = false;

            }

            switch (mirror)
            {
                case Mirrors.LEFT:

                    if (LeftMirrorGeometry != null)
                    {
                        LeftMirrorGeometry.SetActive(true);
                    }

                    leftPanel.SetActive(true);
                    leftMirrorCam.gameObject.SetActive(true);

                    leftSideViewCam.gameObject.SetActive(true);

                    isViewingSides = true;
                    break;
                case Mirrors.RIGHT:

                    if (RightMirrorGeometry != null)
                    {
                        RightMirrorGeometry.SetActive(true);
                    }
                    rightPanel.SetActive(true);
                    rightMirrorCam.gameObject.SetActive(true);

                    rightSideViewCam.gameObject.SetActive(true);

                    isViewingSides = true;
                    break;
                case Mirrors.REAR:

                    rearPanel.SetActive(true);
                    rearViewCam.gameObject.SetActive(true);
                    if (RearMirrorGeometry != null)
                    {
                        RearMirrorGeometry.SetActive(true);
                    }

                    isViewingRear = true;
                    break;
            }

            // Allocates a new WaitForSeconds per run instead of using the cached field; the hold
            // is the same 12 seconds.
            yield return new WaitForSeconds(12);

            switch (mirror)
            {
                case Mirrors.LEFT:

                    if (LeftMirrorGeometry != null)
                    {
                        LeftMirrorGeometry.SetActive(false);
                    }
                    leftPanel.SetActive(false);
                    leftMirrorCam.gameObject.SetActive(false);

                    leftSideViewCam.gameObject.SetActive(false);

                    isViewingSides = false;
                    break;
                case Mirrors.RIGHT:

                    if (RightMirrorGeometry != null)
                    {
                        RightMirrorGeometry.SetActive(false);
                    }

                    rightPanel.SetActive(false);
                    rightMirrorCam.gameObject.SetActive(false);

                    rightSideViewCam.gameObject.SetActive(false);

                    isViewingSides = false;
                    break;
                case Mirrors.REAR:
                    rearPanel.SetActive(false);
                    rearViewCam.gameObject.SetActive(false);
                    if (RearMirrorGeometry != null)
                    {
                        RearMirrorGeometry.SetActive(false);
                    }

                    isViewingRear = false;
                    break;
            }
        }
        else
        {
            yield return null;
        }
    }

    /// <summary>
    /// Outside the OefenTerreinScene, hides every mirror part and clears both flags; inside it the
    /// call does nothing, so mirrors shown by ShowMirrorsForOefenTerrein stay on through
    /// EnableMirror.
    /// </summary>
    public void DisableAllMirrors()
    {
        if (PlayerBusScript.BusInstance == null || PlayerBusScript.BusInstance.OefenTerreinScene == false)
        {
            if (LeftMirrorGeometry != null)
            {
                LeftMirrorGeometry.SetActive(false);
            }
            leftPanel.SetActive(false);
            leftMirrorCam.gameObject.SetActive(false);

            leftSideViewCam.gameObject.SetActive(false);

            isViewingSides = false;

            if (RightMirrorGeometry != null)
            {
                RightMirrorGeometry.SetActive(false);
            }
            rightPanel.SetActive(false);
            rightMirrorCam.gameObject.SetActive(false);
            rightSideViewCam.gameObject.SetActive(false);

            isViewingSides = false;

            rearPanel.SetActive(false);
            rearViewCam.gameObject.SetActive(false);
            if (RearMirrorGeometry != null)
            {
                RearMirrorGeometry.SetActive(false);
            }

            isViewingRear = false;
        }
    }

    /// <summary>
    /// Hides only the rear mirror and has no scene check, so it also acts inside the
    /// OefenTerreinScene.
    /// </summary>
    public void DisableRearMirror()
    {
        rearPanel.SetActive(false);
        rearViewCam.gameObject.SetActive(false);
        if (RearMirrorGeometry != null)
        {
            RearMirrorGeometry.SetActive(false);
        }

        isViewingRear = false;

    }

    public void ViewMirror(Mirrors mirror)
    {
        //Shows the mirror for when the player looks either left, right or behind

        if (PlayerBusScript.BusInstance == null || PlayerBusScript.BusInstance.OefenTerreinScene == false)
        {
            // Ends every coroutine on this component, including pending hide steps. Example:
            // viewing LEFT at 0 s and again at 8 s; without this stop the first run would hide the
            // left mirror at 12 s, cutting the second view to 4 s.
            StopAllCoroutines();

            if (mirror == Mirrors.REAR)
            {
                StartCoroutine(ShowMirror(mirror));
            }
            else
            {
                StartCoroutine(ShowMirror(mirror));
            }
        }
    }

    /// <summary>
    /// show true turns on both side mirrors, and the rear mirror only if Player.Instance.Reverse is
    /// set at that moment; show false hides all three. No scene check is made here.
    /// </summary>
    public void ShowMirrorsForOefenTerrein(bool show)
    {
        if (show)
        {
            //Show all sidemirrors and the rearmirror if you're reversing

            if (LeftMirrorGeometry != null)
            {
                LeftMirrorGeometry.SetActive(true);
            }

            leftPanel.SetActive(true);
            leftMirrorCam.gameObject.SetActive(true);

            leftSideViewCam.gameObject.SetActive(true);

            isViewingSides = true;

            if (RightMirrorGeometry != null)
            {
                RightMirrorGeometry.SetActive(true);
            }
            rightPanel.SetActive(true);
            rightMirrorCam.gameObject.SetActive(true);

            rightSideViewCam.gameObject.SetActive(true);

            isViewingSides = true;

            // Reverse is read once per call; a later change shows up only on the next call or
            // through ShowMirrorsForReverse.
            if (Player.Instance.Reverse)
            {
                rearPanel.SetActive(true);
                rearViewCam.gameObject.SetActive(true);
                if (RearMirrorGeometry != null)
                {
                    RearMirrorGeometry.SetActive(true);
                }



                isViewingRear = true;
            }

        }
        else
        {
            if (LeftMirrorGeometry != null)
            {
                LeftMirrorGeometry.SetActive(false);
            }
            leftPanel.SetActive(false);
            leftMirrorCam.gameObject.SetActive(false);

            leftSideViewCam.gameObject.SetActive(false);

            isViewingSides = false;

            if (RightMirrorGeometry != null)
            {
                RightMirrorGeometry.SetActive(false);
            }

            rightPanel.SetActive(false);

            rightMirrorCam.gameObject.SetActive(false);

            rightSideViewCam.gameObject.SetActive(false);

            isViewingSides = false;

            rearPanel.SetActive(false);
            rearViewCam.gameObject.SetActive(false);


            if (RearMirrorGeometry != null)
            {
                RearMirrorGeometry.SetActive(false);
            }

            isViewingRear = false;
        }
    }

    /// <summary>
    /// Switches only the rear mirror and leaves the side mirrors alone, with no scene check.
    /// </summary>
    public void ShowMirrorsForReverse(bool show)
    {
        if (show)
        {
            rearPanel.SetActive(true);
            rearViewCam.gameObject.SetActive(true);
            if (RearMirrorGeometry != null)
            {
                RearMirrorGeometry.SetActive(true);
            }



            isViewingRear = true;
        }
        else
        {
            rearPanel.SetActive(false);
            rearViewCam.gameObject.SetActive(false);
            if (RearMirrorGeometry != null)
            {
                RearMirrorGeometry.SetActive(false);
            }

            isViewingRear = false;
        }
    }

    /// <summary>
    /// Never stops running coroutines, so several timed views can overlap. A REAR request is
    /// dropped while isViewingSides is true; every other value starts a run. Inside the
    /// OefenTerreinScene nothing happens.
    /// </summary>
    public void ViewMirror(Mirrors mirror, bool adjustment)
    {
        if (PlayerBusScript.BusInstance == null || PlayerBusScript.BusInstance.OefenTerreinScene == false)
        {
            if (mirror == Mirrors.REAR)
            {
                if (!isViewingSides)
                {
                    StartCoroutine(ShowMirror(mirror, adjustment));
                }
            }
            else
            {
                StartCoroutine(ShowMirror(mirror, adjustment));
            }
        }
    }
}
