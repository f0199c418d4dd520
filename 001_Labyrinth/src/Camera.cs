/*
 * Holds a perspective camera's position, target, yaw, pitch, projection and view for the renderer
 * to read. Initialize sets the projection from the field of view and clip planes and leaves the
 * view at identity. Each Update runs the overridable ApplyInput hook, then rebuilds the view as a
 * look-at from position towards target. GetFrustum combines the current view and projection, so it
 * reflects the last Update.
 */
using Microsoft.Xna.Framework;

public class Camera
{
    protected Vector3 startPosition;
    protected Vector3 position;
    protected Vector3 target;
    protected Matrix view;
    protected Matrix projection;
    protected Matrix orientation;
    protected float yaw;
    protected float pitch;
    protected float roll;
    protected float moveSpeed;
    protected float fieldOfView;
    protected float aspectRatio;
    protected float nearPlane;
    protected float farPlane;

    public Camera()
	{
	}

    public Vector3 GetPosition()
    {
        return this.position;
    }

    public void SetPosition(Vector3 value)
    {
        this.position = value;
    }

    public Vector3 GetTarget()
    {
        return this.target;
    }

    public Vector3 GetForward()
    {
        return this.orientation.Forward;
    }

    public Vector3 GetRight()
    {
        return this.orientation.Right;
    }

    /// <summary>
    /// Forward direction turned by yaw only, ignoring pitch, so level movement stays level; at yaw
    /// π/2, Vector3.Forward (0,0,-1) becomes (-1,0,0).
    /// </summary>
    public Vector3 GetFlatForward()
    {
        return Vector3.Transform(Vector3.Forward, Matrix.CreateRotationY(this.GetYaw()));
    }

    public float GetYaw()
    {
        return this.yaw;
    }

    public void SetYaw(float value)
    {
        this.yaw = value;
    }

    public float GetPitch()
    {
        return this.pitch;
    }

    /// <summary>
    /// Pitch is held within ±π/2, so looking straight up or down is the limit; setting 2.0 stores
    /// about 1.5708.
    /// </summary>
    public void SetPitch(float value)
    {
        this.pitch = MathHelper.Clamp(value, -MathHelper.PiOver2, MathHelper.PiOver2);
    }

    public float GetMoveSpeed()
    {
        return this.moveSpeed;
    }

    public void SetMoveSpeed(float value)
    {
        this.moveSpeed = value;
    }

    public Matrix GetView()
    {
        return this.view;
    }

    protected void SetView(Matrix value)
    {
        this.view = value;
    }

    public Matrix GetProjection()
    {
        return this.projection;
    }

    protected void SetProjection(Matrix value)
    {
        this.projection = value;
    }

    public Matrix GetOrientation()
    {
        return this.orientation;
    }

    protected void SetOrientation(Matrix value)
    {
        this.orientation = value;
    }

    /// <summary>
    /// A new frustum is built on each call from view times projection.
    /// </summary>
    public BoundingFrustum GetFrustum()
    {
        return new BoundingFrustum(this.GetView() * this.GetProjection());
    }

    public void Initialize(Vector3 startPosition, float fov, float aspect, float nearClip, float farClip, Vector3 position, Vector3 target)
    {
        this.yaw = this.pitch = this.roll = 0f;
        // Move speed starts at 0.005 whatever the arguments are.
        this.moveSpeed = 0.005f;
        this.startPosition = startPosition;
        this.position = position;
        this.target = target;
        // The view stays identity until the first Update builds it.
        this.view = Matrix.Identity;
        this.projection = Matrix.CreatePerspectiveFieldOfView(fov, aspect, nearClip, farClip);
        this.fieldOfView = fov;
        this.aspectRatio = aspect;
        this.nearPlane = nearClip;
        this.farPlane = farClip;
    }

    public void Update()
    {
        this.ApplyInput();
        this.UpdateOrientation();
    }

    private void UpdateOrientation()
    {
        this.view = Matrix.CreateLookAt(this.GetPosition(), this.target, this.GetOrientation().Up);
    }

    public virtual void Move(float delta)
    {
    }

    protected virtual void ApplyInput()
    {
    }
}
