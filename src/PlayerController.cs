/*
 * Moves the player by point-and-click and switches it into and out of scene activities. Once the
 * game has started, each frame casts a ray from the centre of the camera view and puts the aim
 * marker on the surface it hits. A left click leaves any shower, hammock or wheel state and sends
 * the NavMeshAgent to that point. Trigger volumes with the right tags switch on each activity: the
 * agent is turned off, the player is placed by transform, and leaving restores the agent. The walk
 * sound follows changes in the agent's hasPath.
 */
using UnityEngine;
using UnityEngine.AI;

public class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Assigned in Awake, so if several instances exist, the last one to wake is the one kept.
	/// </summary>
	public static PlayerController Instance;

	public NavMeshAgent agent;
	public Camera cam;
	public Transform aimSprite;
	public ParticleSystem showerParticleSystem;
	public Transform showerExit;
	public Transform hammockExit;
	public Transform radioOn;
	public Transform giveawayWheel;
	public Transform goatTailJoint;
	[SerializeField]
	CanvasGroup giveawayWheelCanvas;

	bool inBath;
	[SerializeField]
	Collar CollarsObject;
	[SerializeField]
	AudioSource walkSound;
	bool previousWalkState;
	bool inHammock;
	public bool inGiveawayWheel;
	public Collar.Collars activeCollar =  Collar.Collars.none;

	void Awake()
	{
		Instance = this;
	}

	void Update()
	{
		if (!GameController.Instance.isStarted) return;

		// Viewport (0.5, 0.5) is the middle of the view, so the aim follows where the camera
		// looks, not where the mouse cursor is.
		Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit))
		{
			aimSprite.position = hit.point;
			aimSprite.transform.forward = -hit.normal;
			// After the sprite is placed and turned, it is lifted 0.001 units in its parent's
			// space so it sits just above the surface.
			aimSprite.transform.localPosition += new Vector3(0, 0.001f, 0);

			aimSprite.gameObject.SetActive(true);

			if (Input.GetMouseButtonDown(0))
			{
				// These exits run before SetDestination because each one turns the agent back on,
				// and a disabled NavMeshAgent cannot take a destination.
				if (inBath)
				{
					StepOutOfShower();
				}
				if (inHammock)
				{
					GetOutOfHammock();
				}
				if (inGiveawayWheel)
				{
					GetOutOfGiveawayWheel();
				}
				agent.SetDestination(hit.point);
			}
		}
		else aimSprite.gameObject.SetActive(false);

		// Walkies
		if(previousWalkState != agent.hasPath)
		{
			// The sound changes only when hasPath flips, so Play is not restarted every frame
			// while walking.
			previousWalkState = agent.hasPath;
			if (previousWalkState) PlayWalkSound();
			else StopWalkSound();
		}
	}

	void PlayWalkSound()
	{
		walkSound.Play();
	}

	void StopWalkSound()
	{
		walkSound.Stop();
	}

	void StepIntoShower(Vector3 showerPosition, Quaternion lookRotation)
	{
		inBath = true;
		// The agent is turned off before the transform is set, so the new position and rotation
		// are not overridden by the agent.
		agent.enabled = false;

		transform.position = showerPosition;
		transform.rotation = lookRotation;
		showerParticleSystem.Play();
		// ToggleHipHurra is called only while the song plays, so here it always stops the song.
		if (HipHurraSang.Instance.songAudio.isPlaying) HipHurraSang.Instance.ToggleHipHurra();
		radioOn.gameObject.SetActive(true);
	}

	void StepOutOfShower()
	{
		inBath = false;
		showerParticleSystem.Stop();
		radioOn.gameObject.SetActive(false);
		transform.position = showerExit.position;
		transform.rotation = showerExit.rotation;
		// The agent is turned back on only after the player is moved to the exit marker, so it
		// resumes from there.
		agent.enabled = true;
	}

	void UseHammock(Vector3 otherPosition, Quaternion lookRotation)
	{
		inHammock = true;
		agent.enabled = false;
		transform.position = otherPosition + new Vector3(0.3f, 0.3f, 0);
		transform.rotation = lookRotation;
		// These two turns lay the goat sideways in the hammock. The -90 turn on the tail joint is
		// undone by the +90 in GetOutOfHammock, so the two must stay paired.
		transform.Rotate(Vector3.forward, 90);
		transform.Rotate(Vector3.left, 180);
		goatTailJoint.Rotate(Vector3.forward, -90);
	}

	void GetOutOfHammock()
	{
		inHammock = false;
		transform.position = hammockExit.position;
		transform.rotation = hammockExit.rotation;
		goatTailJoint.Rotate(Vector3.forward, 90);
		agent.enabled = true;
	}

	void UseGiveawayWheel()
	{
		inGiveawayWheel = true;
		agent.enabled = false;
		if (HipHurraSang.Instance.songAudio.isPlaying) HipHurraSang.Instance.ToggleHipHurra();
		giveawayWheel.GetComponent<AudioSource>().Play();
		giveawayWheelCanvas.alpha = 1;
	}

	void GetOutOfGiveawayWheel()
	{
		inGiveawayWheel = false;
		giveawayWheel.GetComponent<AudioSource>().Stop();
		giveawayWheelCanvas.alpha = 0;
		agent.enabled = true;
	}

	/// <summary>
	/// Toggles or swaps collars. "none" is ignored. Choosing the collar already worn takes it off.
	/// Choosing another collar hides the old one and shows the new one. For example, wearing A and
	/// choosing A gives none; wearing A and choosing B gives B. The enum value is used as the index
	/// into availableCollars, so the enum order must match that array.
	/// </summary>
	public void SetActiveCollar(Collar.Collars selectedItem)
	{
		if (selectedItem == Collar.Collars.none) return;

		// Take off your current collar!
		if (activeCollar != Collar.Collars.none && activeCollar == selectedItem)
		{
			CollarsObject.availableCollars[(int)activeCollar].SetActive(false);
			activeCollar = Collar.Collars.none;
		}
		else
		{
			// Take off your current collar!
			if (activeCollar != Collar.Collars.none)
			{
				CollarsObject.availableCollars[(int)activeCollar].SetActive(false);
			}
			// New collar!
			activeCollar = selectedItem;
			CollarsObject.availableCollars[(int)activeCollar].SetActive(true);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		// Unity still sends trigger messages to a disabled MonoBehaviour, so this check is what
		// keeps a disabled controller from reacting.
		if (!enabled) return;

		if (other.CompareTag("StepIntoShower"))
		{
			StepIntoShower(other.transform.position, other.transform.rotation);
		}
		else if (other.CompareTag("UseHammock"))
		{
			UseHammock(other.transform.position, other.transform.rotation);
		}
		else if (other.CompareTag("UseWheelOfFortune"))
		{
			UseGiveawayWheel();
		}
		else if (other.CompareTag("CollarSign"))
		{
			SetActiveCollar(other.GetComponent<SignTrigger>().activeItem);
		}
	}
}
