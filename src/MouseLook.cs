/*
 * Rotates the object, relative to the rotation captured in Start, by two accumulated angles:
 * rotationX about the up axis and rotationY about the negative right axis. Left-button drags
 * change the angles, and so do the W, A, S and D keys regardless of the axes setting. ClampAngle
 * keeps both angles within their minimum and maximum. The scroll wheel zooms the camera's field of
 * view between 5 and 60 degrees. reset zeroes the angles but leaves the transform unchanged until
 * the next input.
 */
using UnityEngine;

public class MouseLook : MonoBehaviour
{
	public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
	public RotationAxes axes = RotationAxes.MouseXAndY;
	public float sensitivityX = 15f;
	public float sensitivityY = 15f;
	
	public float minimumX = -360f;
	public float maximumX = 360f;
	
	public float minimumY = -60f;
	public float maximumY = 60f;

	private float rotationX    = 0f;
	private float rotationY    = 0f;
	private Quaternion originalRotation;
	
	void Update ()
	{
		if (enabled == true)
		{
			if (Input.GetMouseButton(0))
			{
				if (axes == RotationAxes.MouseXAndY){
					// Subtracting the mouse delta turns the view opposite to the drag direction.
					rotationX -= Input.GetAxis("Mouse X") * sensitivityX;
					rotationY -= Input.GetAxis("Mouse Y") * sensitivityY;
					
					rotationX = ClampAngle(rotationX, minimumX, maximumX);
					rotationY = ClampAngle(rotationY, minimumY, maximumY);
					
					Quaternion xQuaternion = Quaternion.AngleAxis(rotationX, Vector3.up);
					Quaternion yQuaternion = Quaternion.AngleAxis(rotationY, -Vector3.right);
					
					transform.localRotation = originalRotation * xQuaternion * yQuaternion;
				}
				else if (axes == RotationAxes.MouseX)
				{
					rotationX -= Input.GetAxis("Mouse X") * sensitivityX;
					
					rotationX = ClampAngle(rotationX, minimumX, maximumX);
					
					Quaternion xQuaternion = Quaternion.AngleAxis (rotationX, Vector3.up);

					transform.localRotation = originalRotation * xQuaternion;
				}
				else
				{
					rotationY -= Input.GetAxis("Mouse Y") * sensitivityY;

					rotationY = ClampAngle(rotationY, minimumY, maximumY);
					
					// Negating the angle about Vector3.right gives the same rotation as rotationY
					// about -Vector3.right in the combined case.
					Quaternion yQuaternion = Quaternion.AngleAxis(-rotationY, Vector3.right);
					transform.localRotation = originalRotation * yQuaternion;
				}
			}

			if (Input.GetAxis("Mouse ScrollWheel") > 0)
			{
				var cam = GetComponent<Camera>();
				// Changes the field of view by one degree per frame while the wheel moves.
				cam.fieldOfView = Mathf.Max(cam.fieldOfView - 1, 5);
			}
			else if(Input.GetAxis("Mouse ScrollWheel") < 0)
			{
				var cam = GetComponent<Camera>();
				cam.fieldOfView = Mathf.Min(cam.fieldOfView + 1, 60);
			}

            // Support keyboard navigation as well, with shift doubling the speed
		    var rotationSpeed = 0.05f;
            // At default sensitivity, a held key on the Windows player turns 0.005 × 15 = 0.075
            // degrees per frame, or 0.15 with shift. On other platforms it turns ten times that.
            if (Application.platform == RuntimePlatform.WindowsPlayer)
                rotationSpeed = 0.005f;
		    if (Input.GetKey(KeyCode.LeftShift)) rotationSpeed *= 2.0f;

		    // WSAD -> pan around if any are pressed
		    if(Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D))
            {
                // W takes priority over S and D over A when both are held. Both axes scale by
                // sensitivityY.
                if (Input.GetKey(KeyCode.W))
                    rotationY += (rotationSpeed * sensitivityY);
                else if (Input.GetKey(KeyCode.S))
                    rotationY -= (rotationSpeed * sensitivityY);

                if (Input.GetKey(KeyCode.D))
                    rotationX += (rotationSpeed * sensitivityY);
                else if (Input.GetKey(KeyCode.A))
                    rotationX -= (rotationSpeed * sensitivityY);

                rotationX = ClampAngle(rotationX, minimumX, maximumX);
		        rotationY = ClampAngle(rotationY, minimumY, maximumY);
                var xRotation = Quaternion.AngleAxis(rotationX, Vector3.up);
                var yRotation = Quaternion.AngleAxis(rotationY, -Vector3.right);

                transform.localRotation = originalRotation * xRotation * yRotation;
            }
		}
	}
	
	void Start ()
	{
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
		// Captured once; every later rotation is composed onto this value.
		originalRotation = transform.localRotation;
	}
	
	/// <summary>
	/// Wraps by at most one turn before clamping. For example, 370 becomes 10 and -400 becomes -40
	/// before the clamp to [min, max]. With the Y defaults, 75 becomes 60.
	/// </summary>
	public static float ClampAngle (float angle, float min, float max)
	{
		if (angle < -360f)
			angle += 360f;
		
		if (angle > 360f)
			angle -= 360f;
		
		return Mathf.Clamp (angle, min, max);
	}

    public void reset()
    {
        rotationX = 0.0f;
        rotationY = 0.0f;
    }
}
