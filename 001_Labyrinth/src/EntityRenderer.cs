/*
 * Draws a player-shaped character part by part, and skips it when its box lies outside the primary
 * camera's view.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class EntityRenderer
{
	public EntityRenderer()
	{
	}

	public void DrawEntity(GraphicsDevice graphics, PlayerCharacter character)
	{
		// The box sits around the feet position: 0.6 wide and deep, centred on X and Z, and 1.6
		// tall from Y upward.
		BoundingBox playerBox = new BoundingBox(new Vector3(character.GetPosition().X - 0.3f, character.GetPosition().Y, character.GetPosition().Z - 0.3f), new Vector3(character.GetPosition().X + 0.3f, character.GetPosition().Y + 1.6f, character.GetPosition().Z + 0.3f));
		// Only Disjoint skips drawing; a box that is partly in view is still drawn.
		if (SharedHandles.primaryHandle.GetFrustum().Contains(playerBox) == ContainmentType.Disjoint)
		{
			return;
		}
		// Each part gets its world matrix just before its own Draw call, in the order arms, torso,
		// head, legs.
		character.GetLeftArm().SetWorldMatrix(character.GetLeftArmTransform());
		character.GetLeftArm().Draw(graphics);
		character.GetRightArm().SetWorldMatrix(character.GetRightArmTransform());
		character.GetRightArm().Draw(graphics);
		character.GetTorso().SetWorldMatrix(character.GetTorsoTransform());
		character.GetTorso().Draw(graphics);
		character.GetHead().SetWorldMatrix(character.GetHeadTransform());
		character.GetHead().Draw(graphics);
		character.GetLeftLeg().SetWorldMatrix(character.GetLeftLegTransform());
		character.GetLeftLeg().Draw(graphics);
		character.GetRightLeg().SetWorldMatrix(character.GetRightLegTransform());
		character.GetRightLeg().Draw(graphics);
	}
}
