/*
 * Abstract base for world entities: the world's id is stored here. State, position, speed, yaw,
 * pitch, entering a world, spawning at a start position, per-frame update with an audio listener
 * provider and drawing are all left to subclasses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public abstract class Entity
{
	private int id;

	/// <summary>
	/// The id the world keeps this entity under.
	/// </summary>
	public int GetId()
	{
		return id;
	}

	public void SetId(int value)
	{
		id = value;
	}

	public abstract int GetState();

	public abstract Vector3 GetPosition();

	public abstract float GetSpeed();

	public abstract void SetState(int state);

	public abstract void SetPosition(Vector3 newPosition);

	public abstract void SetSpeed(float speed);

	public abstract float GetYaw();

	public abstract void SetYaw(float yaw);

	public abstract float GetPitch();

	public abstract void SetPitch(float pitch);

	public abstract void Enter(WorldManager world);

	public abstract void Spawn(WorldManager world, Vector3 startPos);

	public abstract void Update(GameTime gameTime, IAudioListenerProvider listener);

	public abstract void Draw(GraphicsDevice graphics);

}
