/*
 * Flies the camera with mouse look and keys, but only after the game has started and while the
 * cursor is locked. Start aims it at the goat and seeds yaw and pitch from that aim. The first
 * started frame skips input, and after it lookingAtBobby stays cleared.
 */
using UnityEngine;

public class ExtendedFlycam : MonoBehaviour
{
    public static ExtendedFlycam Instance;
 
	public float cameraSensitivity = 90;
	public float climbSpeed = 2;
	public float normalMoveSpeed = 10;
	public float slowMoveFactor = 0.25f;
	public float fastMoveFactor = 3;
 
	private float rotationX = 0.0f;
	private float rotationY = 0.0f;

	[SerializeField] private Transform boyGoatBobby;
	private bool lookingAtBobby;

	private void Awake() {
		Instance = this;
	}

	private void Start () {
		LookAtBobby();
	}

	private void LateUpdate () {
		if (!GameController.Instance.isStarted) {
			return;
		}
		// Mouse camera angle done.
		if (Cursor.lockState == CursorLockMode.Locked && !lookingAtBobby) {
			
			rotationX += Input.GetAxis("Mouse X") * cameraSensitivity * Time.deltaTime;
			rotationY += Input.GetAxis("Mouse Y") * cameraSensitivity * Time.deltaTime;
			// Pitch is held within ±90 degrees, so the view can't turn past straight up or down.
			rotationY = Mathf.Clamp (rotationY, -90, 90);
 
			transform.localRotation = Quaternion.AngleAxis(rotationX, Vector3.up);
			// Yaw is applied about up, then pitch about left, so a larger rotationY tilts the view
			// upward.
			transform.localRotation *= Quaternion.AngleAxis(rotationY, Vector3.left);

			// Keyboard commands
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
				// Shift multiplies the speed: 10 × 3 = 30 units per second at full axis, while
				// Control gives 10 × 0.25 = 2.5.
				transform.position += transform.forward * (normalMoveSpeed * fastMoveFactor) * Input.GetAxis("Vertical") * Time.deltaTime;
				transform.position += transform.right * (normalMoveSpeed * fastMoveFactor) * Input.GetAxis("Horizontal") * Time.deltaTime;
			}
			else if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey (KeyCode.RightControl)) {
				transform.position += transform.forward * (normalMoveSpeed * slowMoveFactor) * Input.GetAxis("Vertical") * Time.deltaTime;
				transform.position += transform.right * (normalMoveSpeed * slowMoveFactor) * Input.GetAxis("Horizontal") * Time.deltaTime;
			}
			else {
				transform.position += transform.forward * normalMoveSpeed * Input.GetAxis("Vertical") * Time.deltaTime;
				transform.position += transform.right * normalMoveSpeed * Input.GetAxis("Horizontal") * Time.deltaTime;
			}
		
			if (Input.GetKey (KeyCode.Q)) { transform.position += transform.up * climbSpeed * Time.deltaTime; }
			if (Input.GetKey (KeyCode.E)) { transform.position -= transform.up * climbSpeed * Time.deltaTime; }
		}

		// Cleared after any active frame; the mouse look then goes on from the opening aim.
		lookingAtBobby = false;
	}
	
	

	private void LookAtBobby() {
		lookingAtBobby = true;
		transform.LookAt(boyGoatBobby, Vector3.up);
		// Yaw and pitch start from that aim, so the mouse look does not snap back to them at zero.
		Vector3 aim = transform.localRotation.eulerAngles;
		rotationX = aim.y;
		// Euler x runs from 0 to 360, with positive values looking down, while rotationY is
		// applied about left, so it is negated: x 30 gives -30 and x 350 gives 10.
		rotationY = aim.x > 180 ? 360 - aim.x : -aim.x;
	}
}
