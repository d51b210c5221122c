using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows and speaks the next turn from a fixed list of directions each time a lane ends at an
/// intersection.
/// </summary>
[System.Serializable]
public class NavigationManager
{
    public Direction NavigationDirection;

    [SerializeField]
    List<Direction> NavigationRoute;

    [SerializeField]
    int NavigationRouteIndex;

    [SerializeField]
    bool _continueRandomRoute;

    Image image;
    Sprite[] navigationImages;

    AudioClip navigationClipLeft;
    AudioClip navigationClipRight;
    AudioClip navigationClipStraight;

    /// <summary>
    /// An exmaple navigation route that can be used for testing
    /// </summary>
    public NavigationManager(Image image, List<Direction> navigationRoute)
    {
        // This test route is replaced by navigationRoute further down.
        NavigationRoute = new List<Direction>()
        {
            Direction.Left,
            Direction.Right,
            Direction.Straight,
        };
        _continueRandomRoute = true;
        // Sprite slots: 0 default, 1 left, 2 right, 3 straight; the branches below rely on this
        // order.
        navigationImages = new Sprite[4];
        navigationImages[0] = Resources.Load<Sprite>("Navigation/InteriorPanelArrowDefault");
        navigationImages[1] = Resources.Load<Sprite>("Navigation/InteriorPanelArrowLeft");
        navigationImages[2] = Resources.Load<Sprite>("Navigation/InteriorPanelArrowRight");
        navigationImages[3] = Resources.Load<Sprite>("Navigation/InteriorPanelArrowStraight");

        navigationClipLeft = Resources.Load<AudioClip>("Audio/takeleftintersection");
        navigationClipRight = Resources.Load<AudioClip>("Audio/takerightintersection");
        navigationClipStraight = Resources.Load<AudioClip>("Audio/takestraightintersection");
        
        this.image = image;
        image.sprite = navigationImages[0];
        NavigationRoute = navigationRoute;
        DataManager.Instance.endLaneUpdate += EndLaneUpdate;
        DataManager.Instance.leavingIntersectionUpdate += LeavingIntersection;
    }

    public void EndLaneUpdate(object sender, System.EventArgs e)
    {
        DataManager.EndLaneUpdatePkg args = (DataManager.EndLaneUpdatePkg)e;

        bool left = false;
        bool right = false;
        bool straight = false;

        // A roundabout has no priority signals indicating Direction, but the Roundabout
        // obviously does. When a roundabout is taken at the end of a driving path, 
        // (for instance when there is only one exit, or the exit is scripted that way,)
        // a Roundabout is indeed still seen.

        IntersectionLane roundaboutPointer = null;
        // On a roundabout, only one with a left lane takes a direction from the route.
        if(args.intersection.Type == IntersectionType.Roundabout)
        {
   

            foreach (IntersectionLane l in args.intersection.IntersectionLanes)
            {

                if (l.Direction == Direction.Left)
                {
                    roundaboutPointer = l;
                    break;
                }
            }
        }

        // So when the intersection is not a roundabout, or the roundabout has a left lane,
        // the direction can be taken from the navigation route.
        if (roundaboutPointer != null || (args.intersection.Type != IntersectionType.Roundabout)){
            // Once the route index passes the list end, no arrow is shown and only the
            // end-of-route message logic runs.
            if (NavigationRouteIndex < NavigationRoute.Count)
            {


                switch (NavigationRoute[NavigationRouteIndex])
                {

                    case Direction.Left:
                        left = true;
                     
                        break;
                    case Direction.Right:
                        right = true;
                     
                        break;
                    case Direction.Straight:
                        straight = true;
                     
                        break;
                }


            }
            else
            {

                // With a random route continuing, the end of the list shows no message.
                if (!_continueRandomRoute)
                {
                    if (PassengerManager.Instance != null)
                    {
                        // Show success message if all passengers are brought to their destinations
                        if (PassengerManager.Instance.isCarrying() == DataManager.Instance.TotalNumberOfPassengers)
                        {
                            MenuManager.Instance.LevelEnd();
                            MenuManager.Instance.SetMessage("Je hebt de route voltooid en alle passagiers opgehaald, je hebt deze module afgerond.");
                        }
                        else
                        {
                            MenuManager.Instance.SetMessage("Je hebt de route voltooid maar niet alle passagiers opgehaald, wacht tot de tijd om is.");
                        }

                    }
                    else
                    {
                        MenuManager.Instance.SetMessage("Wacht tot de tijd om is.");
                    }
                }
            }
        }

        if (right || left || straight)
        {
            // Advances only when a direction was chosen, so skipped roundabouts do not use up a
            // route step.
            NavigationRouteIndex++;
        }

        if (right)
        {
            // At this point, navigation direction means the direction at the END of an intersectionn,
            // So when a left end turn is seen, the correct imade must be displayed indicating to go back.

            image.sprite = navigationImages[2];
            AudioSource.PlayClipAtPoint(this.navigationClipRight, Player.Instance.transform.position);
            NavigationDirection = Direction.Right;


        }
        else if (left)
        {
            image.sprite = navigationImages[1];
            AudioSource.PlayClipAtPoint(this.navigationClipLeft, Player.Instance.transform.position);
            NavigationDirection = Direction.Left;
        }
        else if (straight)
        {
            image.sprite = navigationImages[3];
            AudioSource.PlayClipAtPoint(this.navigationClipStraight, Player.Instance.transform.position);
            NavigationDirection = Direction.Straight;
        }
        else
        {
            image.sprite = navigationImages[0];
        }
    }

    public void LeavingIntersection(object sender, System.EventArgs e)
    {
        image.sprite = navigationImages[0];
        // Resets the direction to Right on leaving, not to a neutral value.
        NavigationDirection = Direction.Right;
    }
}
