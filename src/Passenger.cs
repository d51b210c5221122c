/*
 * Moves one passenger onto the bus and into a seat in answer to PassengerManager's boarding event.
 * Start turns the script off when no PassengerManager exists; otherwise LateStart subscribes to
 * both events 0.1 seconds later and caches the Rigidbody. A nearby, ready passenger runs BoardBus,
 * which chains WalkToGoal steps along the shared route, claims a seat, sits and parents itself to
 * the bus. LeaveBus walks the route in reverse and starts a 60 second cooldown.
 */
using System.Collections;
using UnityEngine;

public class Passenger : MonoBehaviour {
    Rigidbody rigidBody;
    /// <summary>
    /// boarding blocks a second BoardBus while one is running; readyToBoard is cleared once seated
    /// and during the cooldown.
    /// </summary>
    bool boarding = false;
    /// <summary>
    /// Units per second; at 60 fps a frame moves about 0.017, well inside WalkToGoal's 0.2 stop
    /// radius.
    /// </summary>
    float walkSpeed = 1f;
    bool readyToBoard = true;

    void Start()
    {
        if (PassengerManager.Instance == null)
        {
            enabled = false;
            return;
        }

        // Events raised within the first 0.1 seconds reach no handler of this passenger.
        Invoke("LateStart", 0.1f);
        
    }

    void LateStart()
    {
        PassengerManager.Instance.readyForBoardingUpdate += new PassengerManager.ReadyForBoarding(ReadyForBoardingUpdate);
        PassengerManager.Instance.readyForOffloadUpdate += new PassengerManager.ReadyForOffload(ReadyForOffloadUpdate);

        rigidBody = GetComponent<Rigidbody>();
    }

    IEnumerator resetReadyToBoard()
    {
        readyToBoard = false;
        yield return new WaitForSeconds(60);
        readyToBoard = true;
    }

    /// <summary>
    /// The direction is fixed at the start, and the passenger turns to face it on the horizontal
    /// plane so it stays upright. The Rigidbody position is moved each frame until within 0.2
    /// units, with Speed driving the walk animation meanwhile.
    /// </summary>
    IEnumerator WalkToGoal(Vector3 goal)
    {
        GetComponent<Animator>().SetFloat("Speed", 0.5f);
        var toGoal = (goal - transform.position).normalized;
        transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(toGoal, Vector3.up), Vector3.up);
        while ((goal - transform.position).magnitude > 0.2f)
        {
            rigidBody.position += toGoal * walkSpeed * Time.deltaTime;
            yield return null;
        }
        GetComponent<Animator>().SetFloat("Speed", 0f);
    }

    IEnumerator BoardBus(ReadyForBoardingUpdatePkg boardingPackage)
    {
        // Collider stays off while walking, so the bus and other passengers do not block the
        // route.
        GetComponent<CapsuleCollider>().enabled = false;
        boarding = true;

        yield return new WaitForSeconds(boardingPackage.getDelay());

        foreach (var goal in boardingPackage.boardingRoute)
        {
            yield return StartCoroutine(WalkToGoal(goal.position));
        }

        // Claims the seat only once the route is done. With every seat taken the passenger walks
        // back out and waits for a later boarding.
        var freeSeat = boardingPackage.getFreeSeat();
        if (freeSeat == null)
        {
            for (var i = boardingPackage.boardingRoute.Length-1; i >= 0; --i)
            {
                yield return StartCoroutine(WalkToGoal(boardingPackage.boardingRoute[i].position));
            }
            boarding = false;
            yield break;
        }
        var chairPosition = freeSeat.position;
        var backwards = SteerAssistant.Instance.PlayerObject.transform.forward * -1f;
        // Projects the seat offset onto the bus's backward axis, so the passenger walks down the
        // aisle to the seat's row before stepping in. Example: a seat 3 units back and 1 to the
        // side gives a point 3 units back, then a 1 unit step.
        var alleyGoal = transform.position + backwards * Vector3.Dot(chairPosition - transform.position, backwards);
        yield return StartCoroutine(WalkToGoal(alleyGoal));
        yield return StartCoroutine(WalkToGoal(chairPosition));
        transform.rotation = Quaternion.LookRotation(SteerAssistant.Instance.PlayerObject.transform.forward, Vector3.up);
        GetComponent<Animator>().SetBool("Sitting", true);
        // Riding as the bus's child; readyToBoard stays false so later boarding events skip a
        // seated passenger.
        transform.parent = PlayerBusScript.BusInstance.vehicleInstance.transform;
        readyToBoard = false;
    }

    void ReadyForBoardingUpdate(object sender, System.EventArgs e)
    {

        var boardingPackage = (ReadyForBoardingUpdatePkg)e;
        // 2500 is squared distance, so only passengers within 50 units of the first waypoint
        // board; one already boarding ignores the event.
        if ((transform.position - boardingPackage.boardingRoute[0].position).sqrMagnitude <= 2500 && readyToBoard && !boarding)
        {
            Debug.Log("boarding");
            StartCoroutine(BoardBus(boardingPackage));
        }
        
    }

    /// <summary>
    /// Unparents and stands, waits 5 seconds plus the staggered delay, then lines up across from
    /// the route's last waypoint and walks the route backward. It ends at a random spot up to 2
    /// units forward and right of the first waypoint before the cooldown starts.
    /// </summary>
    IEnumerator LeaveBus(ReadyForOffloadUpdatePkg boardingPackage)
    {
     
        transform.parent = null;
   
        GetComponent<Animator>().SetBool("Sitting", false);
        yield return new WaitForSeconds(5f);
        yield return new WaitForSeconds(boardingPackage.getDelay());
        boarding = false;

        Vector3 firstGoal = boardingPackage.boardingRoute[boardingPackage.boardingRoute.Length-1].position - transform.position;
        Vector3 sidewards = SteerAssistant.Instance.PlayerObject.transform.right;
        if (Vector3.Dot(firstGoal, transform.right) > Vector3.Dot(firstGoal, transform.right*-1))
        {
            sidewards *= -1;
        }
        var alleyGoal = transform.position + sidewards * Vector3.Dot(boardingPackage.boardingRoute[boardingPackage.boardingRoute.Length-1].position - transform.position, sidewards);
        yield return StartCoroutine(WalkToGoal(alleyGoal));

        for (var i = boardingPackage.boardingRoute.Length-1; i >= 0; --i)
        {
            yield return StartCoroutine(WalkToGoal(boardingPackage.boardingRoute[i].position));
        }

        yield return StartCoroutine(WalkToGoal(boardingPackage.boardingRoute[0].position + transform.forward * Random.value * 2 + transform.right * Random.value * 2));
        StartCoroutine(resetReadyToBoard());

    }

    void ReadyForOffloadUpdate(object sender, System.EventArgs e) {
        var boardingPackage = (ReadyForOffloadUpdatePkg)e;
    }
    
}
