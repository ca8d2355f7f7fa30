/*
 * Moves a rigidbody player. Mouse X turns it, keys push it with forces in FixedUpdate, and jump
 * sets an upward velocity. isJumping stays set until vertical speed settles near zero.
 */
using UnityEngine;

public class PlayerMoveAndLook : MonoBehaviour {
    [SerializeField] private Rigidbody rb;
    [SerializeField] private float mouseSensitivity = 1f, forwardMoveforce = 50000, sidewayMoveforce = 25000, jumpForce = 1000;

    private bool isJumping;
    private float lowVelocityTimer;
    private float lowVelocityTimerStep = 0.1f;

    private void Update() {
        if (!GameController.Instance.isStarted) {
            return;
        }
        rb.rotation = Quaternion.Euler(rb.rotation.eulerAngles + new Vector3(0, mouseSensitivity * Input.GetAxis("Mouse X"), 0));

        if (Input.GetButton("Jump") && !isJumping) {
            isJumping = true;
            lowVelocityTimer = 0;
            // jumpForce is written straight into the vertical velocity, not added as a force.
            rb.velocity = new Vector3(rb.velocity.x, jumpForce, rb.velocity.z);
        }
        if (isJumping) {
            if (rb.velocity.y < 0.001f && rb.velocity.y > -0.001f) {
                // The first near-still frame arms a 0.1-second timer, and the jump ends if y speed
                // is near zero again after it. Armed at 5.0, the jump ends on the first still
                // frame past 5.1.
                if (lowVelocityTimer > 0 && lowVelocityTimer < Time.time) {
                    isJumping = false;
                }
                else if (lowVelocityTimer == 0) {
                    lowVelocityTimer = Time.time + lowVelocityTimerStep;
                }
            }
        }
    }
    
    

    private void FixedUpdate() {
        if (!GameController.Instance.isStarted) {
            return;
        }
        if (Input.GetAxisRaw("Vertical") != 0 || Input.GetAxisRaw("Horizontal") != 0) {
            // Inside FixedUpdate, deltaTime is the fixed step, so at 0.02 a full forward key adds
            // 50000 × 0.02 = 1000 per step.
            rb.AddRelativeForce(Input.GetAxisRaw("Horizontal") * sidewayMoveforce * Time.deltaTime,
                0, Input.GetAxisRaw("Vertical") * forwardMoveforce * Time.deltaTime);
        }
        else if (isJumping) {
            Debug.Log(rb.velocity);
            // With no input in the air, horizontal speed is held between -3 and 3 on both axes.
            rb.velocity = new Vector3(Mathf.Clamp(rb.velocity.x, -3, 3), rb.velocity.y,
                Mathf.Clamp(rb.velocity.z, -3, 3));
        }
        
    }
}
