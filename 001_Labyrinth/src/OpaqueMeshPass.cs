/*
 * Draws the opaque buffers of each chunk the camera frustum touches, using the skybox effect's
 * first technique with an identity world matrix. It forces opaque blending, default depth testing
 * and no culling, then puts back only the blend and depth-stencil states, so the rasterizer stays
 * at CullNone.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class OpaqueMeshPass : IDrawable
{
    private WorldManager world;

    public OpaqueMeshPass(WorldManager world)
    {
        this.world = world;
    }

    public void Paint(GraphicsDevice graphicsDevice, Camera camera, GameTime gameTime)
    {
        Fonts.SkyboxFX.CurrentTechnique = Fonts.SkyboxFX.Techniques["Technique1"];
        Fonts.SkyboxFX.Parameters["World"].SetValue(Matrix.Identity);
        Fonts.SkyboxFX.Parameters["View"].SetValue(camera.GetView());
        Fonts.SkyboxFX.Parameters["Projection"].SetValue(camera.GetProjection());

        BlendState defaultBlendState = graphicsDevice.BlendState;
        DepthStencilState defaultDepthStencilState = graphicsDevice.DepthStencilState;

        graphicsDevice.BlendState = BlendState.Opaque;
        graphicsDevice.DepthStencilState = DepthStencilState.Default;
        graphicsDevice.RasterizerState = RasterizerState.CullNone;

        // View times projection gives the frustum, and chunks outside it are skipped before any
        // buffer is bound.
        var frustum = new BoundingFrustum(camera.GetView()*camera.GetProjection());

        foreach (var pass in Fonts.SkyboxFX.CurrentTechnique.Passes)
        {
            pass.Apply();

            for (var i = 0; i < world.GetChunks().Length; i++)
            {
                var chunk = world.GetChunks()[i];

                if (chunk == null)
                    continue;

                if (!frustum.Intersects(chunk.GetBounds()))
                    continue;

                // Buffers are read under the chunk's upload lock, so code holding the same lock
                // cannot change them mid-draw; a continue here releases the lock.
                lock (chunk.uploadLock)
                {
                    if (chunk.GetOpaqueVertexBuffer() == null || chunk.GetOpaqueIndexBuffer() == null)
                        continue;

                    graphicsDevice.SetVertexBuffer(chunk.GetOpaqueVertexBuffer());
                    graphicsDevice.Indices = chunk.GetOpaqueIndexBuffer();

                    // As a triangle list, a chunk with 36 indices draws 36/3 = 12 triangles.
                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                        chunk.GetOpaqueVertexBuffer().VertexCount, 0, chunk.GetOpaqueIndexBuffer().IndexCount/3);
                }
            }
        }

        graphicsDevice.BlendState = defaultBlendState;
        graphicsDevice.DepthStencilState = defaultDepthStencilState;
    }
}
