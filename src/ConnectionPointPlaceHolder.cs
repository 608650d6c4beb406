/*
 * At Awake, puts a connection point prefab instance at the same local position under the same
 * parent and hinges it to the parent's Rigidbody2D. The hinge is wrapped in a breakable building
 * joint with the configured break values. The point is added to the parent BuildingPiece's points,
 * and the placeholder destroys itself.
 */
using UnityEngine;

public class ConnectionPointPlaceHolder : MonoBehaviour {


    public GameObject connectionPointPrefab;
    public float breakForce;
    public float breakAngle;
    public float motorTorque;
	// Use this for initialization
	void Awake () {

        GameObject connectionPoint = GameObject.Instantiate(connectionPointPrefab);
        connectionPoint.SetActive(true);
        connectionPoint.transform.parent = this.transform.parent;
        connectionPoint.transform.localPosition = this.transform.localPosition;
        BreakableBuildingJointController breakableJoint = connectionPoint.AddComponent<BreakableBuildingJointController>();
        breakableJoint.breakForce = breakForce;
        breakableJoint.breakAngle = breakAngle;
        breakableJoint.motorTorque = motorTorque;
        HingeJoint2D newHinge = connectionPoint.AddComponent<HingeJoint2D>();
        breakableJoint.controlledJoint = newHinge;
        // The anchor is the placeholder's local position, which puts the hinge on the parent body
        // at the spot the placeholder marked.
        newHinge.connectedAnchor = new Vector2(this.transform.localPosition.x, this.transform.localPosition.y);
        newHinge.connectedBody = this.transform.parent.GetComponent<Rigidbody2D>();
       
        ConnectionPoint myConnectionPoint = connectionPoint.GetComponent<ConnectionPoint>();

        myConnectionPoint.isPartOfBuilding = true;
        this.transform.parent.GetComponent<BuildingPiece>().points.Add(myConnectionPoint);


        //destroy
        Destroy(this.gameObject);
	}
}
