/*
 * Builds the orientation from pitch, yaw and roll and aims the target one unit ahead, and Move
 * narrows the field of view by a zoom factor.
 */
using Microsoft.Xna.Framework;

public sealed class FirstPersonCamera : Camera
{
    protected override void ApplyInput()
    {
        // Pitch is held within plus or minus a quarter turn, so the view never turns past straight
        // up or down.
        pitch = MathHelper.Clamp(pitch,
            -MathHelper.PiOver2, MathHelper.PiOver2);

        SetOrientation(Matrix.CreateRotationX(pitch)*
                       Matrix.CreateRotationY(yaw)*
                       Matrix.CreateRotationZ(roll));

        target = GetPosition() + GetOrientation().Forward;
    }

    public override void Move(float zoom)
    {
        projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView/zoom, aspectRatio,
            nearPlane, farPlane);
    }
}
