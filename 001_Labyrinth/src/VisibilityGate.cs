/*
 * Draws a monster only when a box one unit wide and 3.2 units tall, standing on its position, lies
 * at least partly inside the primary frustum.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class VisibilityGate
{
    public void TryRender(GraphicsDevice graphicsDevice, AnimatedMonster monster)
    {
        var position = monster.GetPosition();

        var bounds = new BoundingBox(
            new Vector3(position.X - 0.5f, position.Y, position.Z - 0.5f),
            new Vector3(position.X + 0.5f, position.Y + 3.2f, position.Z + 0.5f));

        if (SharedHandles.primaryHandle.GetFrustum().Contains(bounds) == ContainmentType.Disjoint)
            return;

        monster.Draw(graphicsDevice);
    }
}
