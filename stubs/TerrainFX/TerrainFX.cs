// Stand-in for the terrain effect (TerrainFX), a custom shader that cannot be compiled here. It
// keeps the values that are set on it by name and draws through MonoGame's BasicEffect: world,
// view and projection from the parameters of those names, the texture from the parameter that
// holds one, and distance fog from GameSettings.FogStart/FogEnd. Both techniques draw the same way.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class TerrainFX
{
    private readonly BasicEffect effect;

    public TerrainFX(GraphicsDevice device)
    {
        effect = new BasicEffect(device);
        effect.TextureEnabled = true;
        effect.FogEnabled = true;
        effect.FogColor = Vector3.Zero;

        Techniques = new Dictionary<string, TerrainFXTechnique>();
        Techniques["Technique1"] = new TerrainFXTechnique(this);
        Techniques["Technique2"] = new TerrainFXTechnique(this);
        CurrentTechnique = Techniques["Technique1"];
    }

    public Dictionary<string, TerrainFXTechnique> Techniques { get; private set; }

    public TerrainFXTechnique CurrentTechnique { get; set; }

    public TerrainFXParameters Parameters { get; } = new TerrainFXParameters();

    internal void Apply()
    {
        effect.World = (Matrix)Parameters["World"].Value;
        effect.View = (Matrix)Parameters["View"].Value;
        effect.Projection = (Matrix)Parameters["Projection"].Value;
        effect.FogStart = GameSettings.FogStart;
        effect.FogEnd = GameSettings.FogEnd;

        foreach (TerrainFXParameter parameter in Parameters.Values)
        {
            if (parameter.Value is Texture2D)
                effect.Texture = (Texture2D)parameter.Value;
        }

        effect.CurrentTechnique.Passes[0].Apply();
    }
}

/// <summary>
/// The effect's parameters by name; a name is made the first time it is asked for.
/// </summary>
public sealed class TerrainFXParameters
{
    private readonly Dictionary<string, TerrainFXParameter> parameters = new Dictionary<string, TerrainFXParameter>();

    public TerrainFXParameter this[string name]
    {
        get
        {
            TerrainFXParameter parameter;
            if (!parameters.TryGetValue(name, out parameter))
            {
                parameter = new TerrainFXParameter();
                parameters[name] = parameter;
            }
            return parameter;
        }
    }

    internal IEnumerable<TerrainFXParameter> Values
    {
        get { return parameters.Values; }
    }
}

public sealed class TerrainFXParameter
{
    internal object Value = Matrix.Identity;

    public void SetValue(Matrix value) { Value = value; }
    public void SetValue(Vector3 value) { Value = value; }
    public void SetValue(float value) { Value = value; }
    public void SetValue(Texture2D value) { Value = value; }
}

public sealed class TerrainFXTechnique
{
    public TerrainFXTechnique(TerrainFX effect)
    {
        Passes = new[] { new TerrainFXPass(effect) };
    }

    public TerrainFXPass[] Passes { get; private set; }
}

public sealed class TerrainFXPass
{
    private readonly TerrainFX effect;

    public TerrainFXPass(TerrainFX effect)
    {
        this.effect = effect;
    }

    public void Apply()
    {
        effect.Apply();
    }
}
