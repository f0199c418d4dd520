/*
 * Draws each visible chunk in two phases: first its opaque buffers with the terrain effect's first
 * technique under opaque blending, then its transparent buffers with the second technique under
 * non-premultiplied blending and a rising time value. The camera supplies view, projection, eye
 * position and light direction. One frustum culls chunks for both phases, and buffers are read
 * under each chunk's upload lock. Blend and depth-stencil states are put back at the end, but the
 * rasterizer stays at CullNone.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class ScrollingTexturedPass : IDrawable
{
    /// <summary>
    /// This is the time sent to the second technique. It grows by 0.025 on every Paint call rather
    /// than by elapsed game time, so it reaches about 1.0 after 40 frames and its rate follows the
    /// frame rate.
    /// </summary>
    private float floatingFactor;
    private WorldManager world;

    public ScrollingTexturedPass(WorldManager world)
    {
        this.world = world;
    }

    public void Paint(GraphicsDevice graphicsDevice, Camera camera, GameTime gameTime)
    {
        Fonts.TerrainFX.CurrentTechnique = Fonts.TerrainFX.Techniques["Technique1"];
        Fonts.TerrainFX.Parameters["World"].SetValue(Matrix.Identity);
        Fonts.TerrainFX.Parameters["View"].SetValue(camera.GetView());
        Fonts.TerrainFX.Parameters["Projection"].SetValue(camera.GetProjection());
        Fonts.TerrainFX.Parameters[StringDecoder.DecodeString(388776077)].SetValue(Fonts.TerrainTexture);
        Fonts.TerrainFX.Parameters["EyePosition"].SetValue(camera.GetPosition());
        // The light direction is the camera's forward vector, so the shading follows where the
        // camera looks.
        Fonts.TerrainFX.Parameters["SunlightDirection"].SetValue(camera.GetForward());

        BlendState defaultBlendState = graphicsDevice.BlendState;
        DepthStencilState defaultDepthStencilState = graphicsDevice.DepthStencilState;

        graphicsDevice.BlendState = BlendState.Opaque;
        graphicsDevice.DepthStencilState = DepthStencilState.Default;
        graphicsDevice.RasterizerState = RasterizerState.CullNone;

        // It is built once and reused by both phases; Intersects also accepts chunks that are only
        // partly inside.
        var frustum = new BoundingFrustum(camera.GetView()*camera.GetProjection());

        foreach (var pass in Fonts.TerrainFX.CurrentTechnique.Passes)
        {
            pass.Apply();

            for (var i = 0; i < world.GetChunks().Length; i++)
            {
                var chunk = world.GetChunks()[i];

                if (chunk == null)
                    continue;

                if (!frustum.Intersects(chunk.GetBounds()))
                    continue;

                lock (chunk.uploadLock)
                {
                    if (chunk.GetOpaqueVertexBuffer() == null || chunk.GetOpaqueIndexBuffer() == null)
                        continue;

                    graphicsDevice.SetVertexBuffer(chunk.GetOpaqueVertexBuffer());
                    graphicsDevice.Indices = chunk.GetOpaqueIndexBuffer();

                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                        chunk.GetOpaqueVertexBuffer().VertexCount, 0, chunk.GetOpaqueIndexBuffer().IndexCount/3);
                }
            }
        }

        // Depth state stays Default, so transparent surfaces are tested against the depth that the
        // opaque draws already wrote.
        graphicsDevice.BlendState = BlendState.NonPremultiplied;

        Fonts.TerrainFX.CurrentTechnique = Fonts.TerrainFX.Techniques["Technique2"];
        Fonts.TerrainFX.Parameters["time"].SetValue(floatingFactor += 0.025f);

        foreach (var pass in Fonts.TerrainFX.CurrentTechnique.Passes)
        {
            pass.Apply();

            for (var i = 0; i < world.GetChunks().Length; i++)
            {
                var chunk = world.GetChunks()[i];

                if (chunk == null)
                    continue;

                if (!frustum.Intersects(chunk.GetBounds()))
                    continue;

                lock (chunk.uploadLock)
                {
                    if (chunk.GetTransparentVertexBuffer() == null || chunk.GetTransparentIndexBuffer() == null)
                        continue;

                    // Chunks whose transparent buffers exist but hold nothing are skipped as well.
                    if (chunk.GetTransparentVertexBuffer().VertexCount <= 0 || chunk.GetTransparentIndexBuffer().IndexCount <= 0)
                        continue;

                    graphicsDevice.SetVertexBuffer(chunk.GetTransparentVertexBuffer());
                    graphicsDevice.Indices = chunk.GetTransparentIndexBuffer();

                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                        chunk.GetTransparentVertexBuffer().VertexCount, 0, chunk.GetTransparentIndexBuffer().IndexCount/3);
                }
            }
        }

        graphicsDevice.BlendState = defaultBlendState;
        graphicsDevice.DepthStencilState = defaultDepthStencilState;
    }
}
