/*
 * Keeps an ordered list of drawables and paints them in list order with one shared graphics device
 * and camera, so earlier entries draw first. Refresh puts a drawable at the front, while Add and
 * AddAtEnd append it; only Refresh and AddAtEnd ignore null.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class RenderPipeline : IComponentHost
{
    private List<IDrawable> renders;

    private GraphicsDevice graphicsDevice;
    private WorldManager world;
    private Camera camera;

    public RenderPipeline(GraphicsDevice graphicsDevice, Camera camera, WorldManager world)
    {
        this.graphicsDevice = graphicsDevice;
        this.world = world;
        this.camera = camera;

        renders = new List<IDrawable>();
    }

    /// <summary>
    /// Returns the live list, so changes made to it change what Render draws.
    /// </summary>
    public List<IDrawable> Get()
    {
        return renders;
    }

    private void Set(List<IDrawable> renders)
    {
        this.renders = renders;
    }

    public void Add(IDrawable component)
    {
        renders.Add(component);
    }

    public void Render(GameTime gameTime)
    {
        // Changing the list from inside a Paint call breaks this foreach with an exception.
        foreach (var render in renders)
        {
            render.Paint(graphicsDevice, camera, gameTime);
        }
    }

    public void AddAtEnd(IDrawable component)
    {
        if (component == null)
            return;

        renders.Add(component);
    }

    public void Refresh(IDrawable component)
    {
        if (component == null)
            return;

        renders.Insert(0, component);
    }

    public void Clear()
    {
        renders.Clear();
    }

    public void Remove(IDrawable component)
    {
        // Drops only the first matching entry, so a drawable added twice is still drawn once.
        renders.Remove(component);
    }

    /// <summary>
    /// Rebuilds the camera's view from its current position and angles, ready for Render.
    /// </summary>
    public void Update(GameTime gameTime)
    {
        camera.Update();
    }
}
