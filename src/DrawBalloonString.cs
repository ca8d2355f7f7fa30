/*
 * Draws a line through the given points' positions every frame, in the editor as well as in play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DrawBalloonString : MonoBehaviour {
    public Transform[] points;
    public LineRenderer lineRenderer;


    private void Start() {
        lineRenderer.positionCount = points.Length;
    }

    private void Update() {
        for (int i = 0; i < points.Length; i++) {
            lineRenderer.SetPosition(i, points[i].position);
        }
    }
}
