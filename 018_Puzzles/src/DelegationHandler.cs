/*
 * Draws a curved line from a voter to its guru while a delegation is active, and reshapes it every
 * frame so it follows both as they move. Start must run before any other call, because it creates
 * the LineRenderer that they all use. SetDelegation and StopDelegation only show or hide the line
 * and set the flag that Update checks. setColour replaces the line's material with one tinted in
 * the guru's colour.
 */
using UnityEngine;

public class DelegationHandler : MonoBehaviour {
    /// <summary>
    /// Number of sampled points along the curve; Start sizes the LineRenderer to this, and
    /// DrawDelegationCurve fills every slot.
    /// </summary>
    private int numCurvePoints = 10;
    private LineRenderer delegationLine;
    private VoterHandler voter;
    private VoterHandler guru;
    private bool delegated;

    void Start() {
        delegationLine = new GameObject("Line").AddComponent<LineRenderer>();
        delegationLine.startColor = Color.black;
        delegationLine.endColor = Color.black;
        delegationLine.startWidth = 0.1f;
        delegationLine.endWidth = 0.1f;
        delegationLine.positionCount = numCurvePoints;
        delegationLine.useWorldSpace = true;
        delegationLine.enabled = false;     
    }

    public void SetDelegation(VoterHandler voter, VoterHandler guru) {
        delegationLine.enabled = true;  
        this.voter = voter;
        this.guru = guru;
        delegated = true;
    }

    public void StopDelegation() {
        delegationLine.enabled = false;
        delegated = false;
    }
    
    private void DrawDelegationCurve(Vector3 point0, Vector3 point1, Vector3 point2)
    {
      for (var i = 0; i < numCurvePoints; i++)
      {
        // Dividing by count minus one makes t run from 0 to exactly 1, so the first point sits on
        // the voter and the last on the guru; with 10 points t steps by 1/9.
        var t = i / (numCurvePoints - 1.0f);
        // Quadratic Bezier formula: the middle control point pulls the curve toward itself without
        // the curve passing through it.
        var a = (1.0f - t) * (1.0f - t) * point0 + 2.0f * (1.0f - t) * t * point1 + t * t * point2;
        this.delegationLine.SetPosition(i, a);
      }
    }

    public void setColour(Color guruColour) {
        Material mat = new Material(Shader.Find("Standard"));
        mat.color = guruColour;
        delegationLine.GetComponent<Renderer>().material = mat;
    }

    // Update is called once per frame
    void Update() {
        if(delegated) {
            float midX;
            // Lower coordinate plus half the distance gives the midpoint in both branches, e.g.
            // voter x 4 and guru x -2 gives -2 + 6/2 = 1.
            if(voter.transform.position.x <= guru.transform.position.x) {
                midX = voter.transform.position.x + Mathf.Abs(voter.transform.position.x - guru.transform.position.x)/2;
            } else {
                midX = guru.transform.position.x + Mathf.Abs(voter.transform.position.x - guru.transform.position.x)/2;
            }
            float midZ;
            if(voter.transform.position.z <= guru.transform.position.z) {
                midZ = voter.transform.position.z + Mathf.Abs(voter.transform.position.z - guru.transform.position.z)/2;
            } else {
                midZ = guru.transform.position.z + Mathf.Abs(voter.transform.position.z - guru.transform.position.z)/2;
            }
            Vector3 v1 = voter.transform.position;
            // Control point raised 1.5 above the voter; with voter and guru at equal height the
            // curve peaks 0.75 above them at t = 0.5.
            Vector3 v2 = new Vector3(midX, voter.transform.position.y+1.5f, midZ);
            Vector3 v3 = guru.transform.position;
            DrawDelegationCurve(v1, v2, v3);
        }
    }
    
    public void Remove() {
        delegated = false;
        Destroy(delegationLine);
        Destroy(gameObject);
        Destroy(this);
    }
}
