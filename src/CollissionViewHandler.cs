/*
 * Shows a post-crash panel with its own camera aimed at the collision point, and raises the static
 * ShouldClose flag when its full-screen button is tapped. InitiateCollissionView places the camera
 * and opens the panel, HandleCollissionViewInput orbits and zooms the camera from the arrow keys,
 * and DisableView hides the panel. The background only catches clicks while the panel is open.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class CollissionViewHandler : MonoBehaviour
{
    public static CollissionViewHandler Instance { get; private set;}


    [SerializeField]
    GameObject CollissionViewPanel;

    [SerializeField]
    Camera CollissionViewCamera;

    [SerializeField]
    Button _touchHandler;

    [SerializeField]
    Text _collisionText;

    [SerializeField]
    Image _background;

    /// <summary>
    /// Only the tap handler wired in Awake sets this, and nothing in this class sets it back to
    /// false.
    /// </summary>
    public static bool ShouldClose { get; set; }

    static UnityAction co;


    void Awake()
    {
        Instance = this;
        if (_collisionText != null)
        {
            _collisionText.text = "Dat was een botsing!\nTik op het scherm om verder te gaan.";
        }
        _touchHandler.onClick.AddListener(delegate 
        {
            ShouldClose = true;
        });
        _background.raycastTarget = false;
    }

    public void InitiateCollissionView(Vector3 collissionPosition)
    {
        var cameraPosition = collissionPosition;
        // A crash at (10, 0, 20) puts the camera at (15, 5, 20), about 7.07 units away, which is
        // inside the 2 to 35 zoom range.
        cameraPosition.y += 5;
        cameraPosition.x += 5;
        CollissionViewCamera.transform.position = cameraPosition;
        CollissionViewCamera.transform.LookAt(collissionPosition);
        CollissionViewPanel.SetActive(true);
        _background.raycastTarget = true;
    }

    public void DisableView()
    {
        CollissionViewPanel.SetActive(false);
        _background.raycastTarget = false;
    }

    public void SetUserData(string data)
    {
        // Expects "userID;moduleID", such as "12;3"; int.Parse throws if either field is not a
        // number.
        var dataSplit = data.Split(';');
        DataManager.Instance.userID = int.Parse(dataSplit[0]);
        DataManager.Instance.moduleID = int.Parse(dataSplit[1]);
    }

    public void HandleCollissionViewInput(Vector3 collissionPosition)
    {
        var distanceVector = collissionPosition - CollissionViewCamera.transform.position;

        var distanceMagnitude = distanceVector.magnitude;

        var moveDirection = distanceVector / distanceMagnitude;

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            // Unscaled time keeps the orbit at 50 degrees per second and the zoom at 10 units per
            // second even while Time.timeScale is 0.
            CollissionViewCamera.transform.RotateAround(collissionPosition, Vector3.up, 50f * Time.unscaledDeltaTime);
        } 
        else if (Input.GetKey(KeyCode.RightArrow))
            {
                CollissionViewCamera.transform.RotateAround(collissionPosition, Vector3.up, -50f * Time.unscaledDeltaTime);
            }

        if (Input.GetKey(KeyCode.UpArrow))
        {
            // The distance is checked before the step, so one move can end slightly inside 2 units
            // or slightly past 35.
            if (distanceMagnitude > 2)
            {
                CollissionViewCamera.transform.position += moveDirection * 10 * Time.unscaledDeltaTime;
            }
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            if (distanceMagnitude < 35)
            {
                CollissionViewCamera.transform.position -= moveDirection * 10 * Time.unscaledDeltaTime;
            }
        }

        CollissionViewCamera.transform.LookAt(collissionPosition);
        
    }
}
