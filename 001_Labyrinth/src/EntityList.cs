/*
 * Implements IComponentHost over a list of drawables and keeps the WorldManager it was built with.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

public sealed class EntityList : IComponentHost
{
	private WorldManager world;
	private List<IDrawable> items;

	public EntityList(WorldManager world)
	{
		this.world = world;
		items = new List<IDrawable>();
	}

	/// <summary>
	/// Returns the list itself, so callers edit it in place.
	/// </summary>
	public List<IDrawable> Items
	{
		get
		{
			return items;
		}
	}

	public void Add(IDrawable item)
	{
	}

	public void Remove(IDrawable item)
	{
	}

	public void Refresh(IDrawable item)
	{
	}

	public void Initialize()
	{
	}

	public void Update(GameTime gameTime)
	{
	}
}
