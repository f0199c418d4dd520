using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class EntityRenderer
{
	public EntityRenderer()
	{
	}

	/// <summary>
	/// Draws the six body parts of a character unless its bounds are entirely outside the primary
	/// camera's frustum.
	/// </summary>
	public void DrawEntity(GraphicsDevice graphics, PlayerCharacter character)
	{
		// The box is 0.6 wide and deep and 1.6 tall, standing on the character position.
		BoundingBox playerBox = new BoundingBox(new Vector3(character.Distance().X - 0.3f, character.Distance().Y, character.Distance().Z - 0.3f), new Vector3(character.Distance().X + 0.3f, character.Distance().Y + 1.6f, character.Distance().Z + 0.3f));
		// Only a fully disjoint box is culled. Partial overlap still draws.
		if (SharedHandles.primaryHandle.GetFrustum().Contains(playerBox) == ContainmentType.Disjoint)
		{
			return;
		}
		// Each part gets its transform set before it is drawn with the device.
		character.GetLeftArm().__neb6618572bf9d4dff5031dfb(character.GetLeftArmTransform());
		character.GetLeftArm().__n1775adf0dc8933ec80f13637(graphics);
		character.GetRightArm().__neb6618572bf9d4dff5031dfb(character.GetRightArmTransform());
		character.GetRightArm().__n1775adf0dc8933ec80f13637(graphics);
		character.GetTorso().__neb6618572bf9d4dff5031dfb(character.GetTorsoTransform());
		character.GetTorso().__n1775adf0dc8933ec80f13637(graphics);
		character.GetHead().__neb6618572bf9d4dff5031dfb(character.GetHeadTransform());
		character.GetHead().__n1775adf0dc8933ec80f13637(graphics);
		character.GetLeftLeg().__neb6618572bf9d4dff5031dfb(character.GetLeftLegTransform());
		character.GetLeftLeg().__n1775adf0dc8933ec80f13637(graphics);
		character.GetRightLeg().__neb6618572bf9d4dff5031dfb(character.GetRightLegTransform());
		character.GetRightLeg().__n1775adf0dc8933ec80f13637(graphics);
	}
}
